using System;
using UnityEngine;

namespace PelvaNix
{
    /// <summary>
    /// JsonUtility reads only objects; a top-level JSON array (of objects or of strings) is read by
    /// wrapping it in an object with one array field.
    /// </summary>
    public static class JsonUtilityExtensions
    {
        [Serializable]
        private sealed class ArrayWrapper<T>
        {
            public T[] items;
        }

        /// <summary>
        /// Reads a top-level JSON array such as "[{...},{...}]" or "[\"a\",\"b\"]" into an array.
        /// </summary>
        public static T[] DeserializeArray<T>(this string json)
        {
            return JsonUtility.FromJson<ArrayWrapper<T>>("{\"items\":" + json + "}").items;
        }
    }
}
