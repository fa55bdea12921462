/*
 * Drives a LayoutElement's preferred width between two floats: the base advances a 0..1 progress,
 * LerpUnclamped turns it into a width, and Set writes that width each update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable change of a LayoutElement's preferred width.
    /// </summary>
    public sealed class PreferredWidthTween : ValueLerpTween<float>
    {
        LayoutElement _layoutElement;

        /// <summary>
        /// Passes false as the base's last argument, so the width follows scaled game time.
        /// </summary>
        public PreferredWidthTween(LayoutElement target, float startValue, float endValue, bool blockInputWhilePlaying = false)
            : base(startValue, endValue, blockInputWhilePlaying, false)
        {
            _layoutElement = target;
        }

        protected override float LerpUnclamped(float start, float end, float t) => Mathf.LerpUnclamped(start, end, t);

        protected override void Set(float value) => _layoutElement.preferredWidth = value;
    }
}
