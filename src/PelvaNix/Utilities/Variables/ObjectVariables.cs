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

        public static implicit operator AnimationCurve(AnimationCurveVariable variable)
        {
            return variable.Value;
        }
    }
}
