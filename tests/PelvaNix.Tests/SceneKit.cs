using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Tests
{
    /// <summary>
    /// Scene objects built in code as a saved scene would hold them.
    /// </summary>
    internal static class SceneKit
    {
        /// <summary>
        /// Adds a script and fills its serialized fields as the Inspector would.
        /// </summary>
        public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            foreach (var (field, value) in fields) Engine.SetField(component, field, value);
            return component;
        }

        /// <summary>
        /// A byte buffer asset of the size its users expect (one byte a block or pixel).
        /// </summary>
        public static ByteArray Bytes(int length)
        {
            var bytes = ScriptableObject.CreateInstance<ByteArray>();
            bytes.Value = new byte[length];
            return bytes;
        }

        /// <summary>
        /// A tap as the input module sends it: pointer down, up, then click, each to the object's
        /// enabled handlers.
        /// </summary>
        public static void Tap(Component target)
        {
            var data = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute<IPointerDownHandler>(target.gameObject, data, (handler, _) => handler.OnPointerDown(data));
            ExecuteEvents.Execute<IPointerUpHandler>(target.gameObject, data, (handler, _) => handler.OnPointerUp(data));
            ExecuteEvents.Execute<IPointerClickHandler>(target.gameObject, data, (handler, _) => handler.OnPointerClick(data));
        }
    }
}
