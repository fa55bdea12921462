/*
 * Gives the base tween a float lerp and writes each value it produces into the target
 * CanvasGroup's alpha.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable alpha change for a CanvasGroup.
    /// </summary>
    public sealed class CanvasGroupAlphaTween : ValueLerpTween<float>
    {
        CanvasGroup _canvasGroup;

        public CanvasGroupAlphaTween(CanvasGroup target, float startValue, float endValue, bool blockInputWhilePlaying = false, bool useUnscaledTime = false)
            : base(startValue, endValue, blockInputWhilePlaying, useUnscaledTime)
        {
            _canvasGroup = target;
        }

        /// <summary>
        /// Unclamped, so a t outside 0 to 1 extrapolates: going from 0 to 1, t = 1.2 gives 1.2.
        /// </summary>
        protected override float LerpUnclamped(float start, float end, float t) => Mathf.LerpUnclamped(start, end, t);

        protected override void Set(float value) => _canvasGroup.alpha = value;
    }
}
