using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Tests.UI
{
    /// <summary>
    /// What a scene would hold: objects made inactive first so that fields are set before Awake, and
    /// pointer events as the input module sends them.
    /// </summary>
    internal static class UiTestKit
    {
        public static GameObject UiObject(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        public static PointerEventData Pointer(Vector2 position = default) => new PointerEventData(null) { position = position };

        public static void Step(float seconds) => Engine.Step(Mathf.CeilToInt(seconds / Engine.FrameDeltaTime) + 1);
    }
}
