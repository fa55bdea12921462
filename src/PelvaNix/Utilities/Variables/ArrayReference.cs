using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    /// <summary>
    /// An array kept in an asset so that several components share it (a reused buffer, a set of
    /// options). It stands in wherever its array is expected.
    /// </summary>
    public abstract class ArrayReference<T> : ScriptableObject
    {
        public T[] Value;

        public int Length
        {
            get { return Value.Length; }
        }

        public T this[int index]
        {
            get { return Value[index]; }
            set { Value[index] = value; }
        }

        public static implicit operator T[](ArrayReference<T> reference)
        {
            return reference.Value;
        }
    }
}
