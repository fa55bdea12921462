using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace PelvaNix.Tests.Web
{
    /// <summary>
    /// Builds scene objects as the scripts' serialized fields name them: each null reference field
    /// (GameObject, component, ScriptableObject) gets a new object, arrays and lists an empty one, and
    /// the project's own scripts made so are wired the same way. Build under an inactive root, then
    /// activate it, so Awake runs on wired objects as it would on a loaded scene.
    /// </summary>
    internal static class SceneWiring
    {
        public static T Wire<T>(T component, int depth = 3) where T : Component
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && !field.IsInitOnly;
                    if (serialized && field.GetValue(component) == null)
                    {
                        object value = Make(field.FieldType, field.Name, component, depth);
                        if (value != null)
                        {
                            field.SetValue(component, value);
                        }
                    }
                }
            }
            return component;
        }

        static object Make(Type type, string name, Component owner, int depth)
        {
            if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()))
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && typeof(IList).IsAssignableFrom(type) && typeof(UnityEngine.Object).IsAssignableFrom(type.GetGenericArguments()[0]))
            {
                return Activator.CreateInstance(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return ScriptableObject.CreateInstance(type);
            }
            if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || depth <= 0))
            {
                return null;
            }
            var child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(Transform))
            {
                return child.transform;
            }
            Component made = child.GetComponent(type) ?? child.AddComponent(type);
            if (made is MonoBehaviour && type.Assembly != typeof(MonoBehaviour).Assembly)
            {
                Wire(made, depth - 1);
            }
            return made;
        }
    }
}
