/*
 * ScriptableObject asset holding one Decoration for DecorationReference to read; SetValue from
 * another variable shares that variable's instance.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/DataStructures/Decoration")]
    public sealed class DecorationVariable : ScriptableObject
    {
        public Decoration Value;

        public void SetValue(Decoration value)
        {
            Value = value;
        }

        public void SetValue(DecorationVariable value)
        {
            Value = value.Value;
        }
    }
}
