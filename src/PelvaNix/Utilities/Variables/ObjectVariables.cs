using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    [CreateAssetMenu(menuName = "PelvaNix/Variables/LayerMask")]
    public sealed class LayerMaskVariable : ScriptableObject
    {
        public LayerMask Value;

        public static implicit operator LayerMask(LayerMaskVariable variable)
        {
            return variable.Value;
        }

        public static implicit operator int(LayerMaskVariable variable)
        {
            return variable.Value;
        }
    }

    /// <summary>
    /// A transform one component publishes (the player's) for others to follow.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Variables/Transform")]
    public sealed class TransformVariable : ScriptableObject
    {
        public Transform Value;

        public void SetValue(Transform value)
        {
            Value = value;
        }
    }

    [CreateAssetMenu(menuName = "PelvaNix/Variables/AnimationCurve")]
    public sealed class AnimationCurveVariable : ScriptableObject
    {
        public AnimationCurve Value;

        /// <summary>
        /// The time of the curve's last key, 0 for a curve without keys.
        /// </summary>
        public float TimeSpan
        {
            get { return Value.length == 0 ? 0f : Value[Value.length - 1].time; }
        }

        public static implicit operator AnimationCurve(AnimationCurveVariable variable)
        {
            return variable.Value;
        }
    }
}
