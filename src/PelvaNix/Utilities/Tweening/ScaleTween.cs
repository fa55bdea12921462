/*
 * Drives a transform's local scale between two vectors; the base hands its 0..1 progress to
 * LerpUnclamped, and Set writes each result.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable change of a transform's local scale.
    /// </summary>
    public sealed class ScaleTween : ValueLerpTween<Vector3>
    {
        Transform _transform;

        public ScaleTween(Transform target, Vector3 startValue, Vector3 endValue, bool blockInputWhilePlaying = false)
            : base(startValue, endValue, blockInputWhilePlaying, false)
        {
            _transform = target;
        }

        /// <summary>
        /// Interpolates per component: at t 0.5, (1,1,1) to (2,2,2) gives (1.5,1.5,1.5).
        /// </summary>
        protected override Vector3 LerpUnclamped(Vector3 start, Vector3 end, float t) => Vector3.LerpUnclamped(start, end, t);

        protected override void Set(Vector3 value) => _transform.localScale = value;
    }
}
