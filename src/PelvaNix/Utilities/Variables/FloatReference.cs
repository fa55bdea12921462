namespace PelvaNix.Utilities.Variables
{
    /// <summary>
    /// A float set in place or read from a shared FloatVariable, as DecorationReference does for
    /// decorations.
    /// </summary>
    [System.Serializable]
    public class FloatReference
    {
        public bool UseConstant = true;
        public float ConstantValue;
        public FloatVariable Variable;

        public FloatReference() { }

        public FloatReference(float value)
        {
            UseConstant = true;
            ConstantValue = value;
        }

        /// <summary>
        /// With UseConstant false this reads Variable, which must then be assigned.
        /// </summary>
        public float Value
        {
            get { return UseConstant ? ConstantValue : Variable.Value; }
        }

        public static implicit operator float(FloatReference reference)
        {
            return reference.Value;
        }
    }
}
