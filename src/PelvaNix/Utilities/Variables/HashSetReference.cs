using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    /// <summary>
    /// A set kept in an asset so that the objects that fill it and the loop that reads it share it.
    /// </summary>
    public abstract class HashSetReference<T> : ScriptableObject
    {
        public readonly HashSet<T> Values = new HashSet<T>();
    }
}
