using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    [CreateAssetMenu(menuName = "PelvaNix/Variables/Int")]
    public sealed class IntVariable : ScriptableObject
    {
        public int Value;
    }

    /// <summary>
    /// An int set in place or read from a shared IntVariable.
    /// </summary>
    [System.Serializable]
    public class IntReference
    {
        public bool UseConstant = true;
        public int ConstantValue;
        public IntVariable Variable;

        public IntReference() { }

        public IntReference(int value)
        {
            UseConstant = true;
            ConstantValue = value;
        }

        public int Value
        {
            get { return UseConstant ? ConstantValue : Variable.Value; }
        }

        /// <summary>
        /// Writes where the value is read from: the constant, or the shared variable.
        /// </summary>
        public void SetValue(int value)
        {
            if (UseConstant) { ConstantValue = value; }
            else { Variable.Value = value; }
        }

        public void ApplyChange(int amount)
        {
            SetValue(Value + amount);
        }

        public static implicit operator int(IntReference reference)
        {
            return reference.Value;
        }
    }
}
