/*
 * Gives the base tween a float lerp and writes each value into the target LayoutElement's
 * preferred height, which the surrounding layout then uses to size the element.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable change of a LayoutElement's preferred height.
    /// </summary>
    public sealed class PreferredHeightTween : ValueLerpTween<float>
    {
        LayoutElement _layoutElement;

        public PreferredHeightTween(LayoutElement target, float startValue, float endValue, bool blockInputWhilePlaying = false, bool useUnscaledTime = false)
            : base(startValue, endValue, blockInputWhilePlaying, useUnscaledTime)
        {
            _layoutElement = target;
        }

        protected override float LerpUnclamped(float start, float end, float t) => Mathf.LerpUnclamped(start, end, t);

        /// <summary>
        /// Only the preferred height changes; the element's minimum and flexible heights are left
        /// as they are.
        /// </summary>
        protected override void Set(float value) => _layoutElement.preferredHeight = value;
    }
}
