using System;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Tests.Arcade
{
    /// <summary>
    /// What the library, arcade and share flow scenes are made of: UI objects with their scripts and
    /// serialized fields, and taps as the input module sends them.
    /// </summary>
    internal static class ArcadeKit
    {
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A child with a script whose serialized fields are set as the Inspector would.</summary>
        public static T Ui<T>(string name, Transform parent, params (string field, object value)[] fields) where T : Component
        {
            return SceneKit.Add<T>(Ui(name, parent), fields);
        }

        /// <summary>
        /// The scene's update loop and time cache (what the debounce timers read); returns the update
        /// group that managed scripts join.
        /// </summary>
        public static HashSetIUpdate Managers(Transform parent) => Managers(parent, out _);

        public static HashSetIUpdate Managers(Transform parent, out HashSetIFixedUpdate fixedUpdates)
        {
            var updates = ScriptableObject.CreateInstance<HashSetIUpdate>();
            fixedUpdates = ScriptableObject.CreateInstance<HashSetIFixedUpdate>();
            var managers = Ui("Managers", parent);
            SceneKit.Add<UpdateManager>(managers, ("_updateGroups", new[] { updates }), ("_fixedUpdateGroups", new[] { fixedUpdates }));
            SceneKit.Add<UnityCacheUpdater>(managers, ("_updateGroup", updates), ("_fixedUpdateGroup", fixedUpdates));
            return updates;
        }

        /// <summary>The nav menu prefab with the parts it wires when it wakes.</summary>
        public static UINavMenu NavMenuPrefab()
        {
            var prefab = Engine.CreatePrefab("NavMenu");
            prefab.AddComponent<RectTransform>();
            return SceneKit.Add<UINavMenu>(prefab, ("_uiTapOverlay", Ui<UITapOverlay>("TapOverlay", prefab.transform)),
                ("_musicSlider", Ui<Slider>("Music", prefab.transform)), ("_sfxSlider", Ui<Slider>("SFX", prefab.transform)));
        }


        public static Sprite Sprite() => UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        /// <summary>
        /// Pointer down, up and click on the object's enabled handlers, in the input module's order;
        /// an inactive object, or one whose graphic takes no raycasts, gets none.
        /// </summary>
        public static void Tap(Component target)
        {
            var graphic = target.GetComponent<UnityEngine.UI.Graphic>();
            if (graphic == null || graphic.raycastTarget) SceneKit.Tap(target);
        }
    }
}
