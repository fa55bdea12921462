using UnityEngine;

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
    }
}
