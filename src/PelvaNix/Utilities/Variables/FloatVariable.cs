/*
 * Keeps one float in an asset, so every component referencing that asset sees the same value;
 * writing through Value or SetValue both notify listeners.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    /// <summary>
    /// A float kept in an asset; listeners hear each change.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Variables/Float")]
    public sealed class FloatVariable : ScriptableObject
    {
        [SerializeField] private float _value;

        public event System.Action<float> OnValueChanged;

        public float Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        public void SetValue(float value)
        {
            _value = value;
            // Raised even when the value is unchanged, while Inspector edits to the serialized
            // field raise nothing.
            OnValueChanged?.Invoke(value);
        }

        public static implicit operator float(FloatVariable variable)
        {
            return variable.Value;
        }
    }
}
