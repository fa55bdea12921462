/*
 * Holds either a fixed Decoration or a DecorationVariable and resolves to one of them. Value
 * returns the variable's current decoration when UseConstant is false, and the constant otherwise,
 * which is the default. The implicit conversion lets a reference be used wherever a Decoration is
 * expected.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [System.Serializable]
    public class DecorationReference
    {
        public Decoration ConstantValue;
        public DecorationVariable Variable;
        public bool UseConstant = true;

        public DecorationReference() { }

        public DecorationReference(Decoration value)
        {
            this.UseConstant = true;
            this.ConstantValue = value;
        }

        public Decoration Value
        {
            get
            {
                // Reads through the variable on every access, so changes to the variable show up
                // without updating this reference.
                if (this.UseConstant == false)
                {
                    return this.Variable.Value;
                }

                return this.ConstantValue;
            }
        }

        public static implicit operator Decoration(DecorationReference reference)
        {
            return reference.Value;
        }
    }
}
