using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable colour change for a UI Graphic that can run on unscaled time and tells its end
    /// colour.
    /// </summary>
    public sealed class BetterGraphicColorTween : ValueLerpTween<Color>
    {
        Graphic _graphic;

        public BetterGraphicColorTween(Graphic target, Color startValue, Color endValue, bool blockInputWhilePlaying = false, bool useUnscaledTime = false)
            : base(startValue, endValue, blockInputWhilePlaying, useUnscaledTime)
        {
            _graphic = target;
        }

        protected override Color LerpUnclamped(Color start, Color end, float t) => Color.LerpUnclamped(start, end, t);

        protected override void Set(Color value) => _graphic.color = value;
    }
}
