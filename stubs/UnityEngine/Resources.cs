// Stands in for Unity's UnityEngine.Resources: there are no built assets, so Load answers null (LoadAll empty)
// unless the host or a test registered an object under that path with Resources.Register.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

        /// <summary>Stand-in call: makes Load(path) find obj.</summary>
        public static void Register(string path, Object obj) => s_Registered[path] = obj;

        internal static void Clear() => s_Registered.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) =>
            s_Registered.TryGetValue(path, out Object o) && o && systemTypeInstance.IsInstanceOfType(o) ? o : null;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            var list = new List<Object>();
            foreach (var kv in s_Registered)
                if ((kv.Key == prefix || prefix.Length == 0 || kv.Key.StartsWith(prefix + "/")) && kv.Value && systemTypeInstance.IsInstanceOfType(kv.Value))
                    list.Add(kv.Value);
            return list.ToArray();
        }

    }
}
