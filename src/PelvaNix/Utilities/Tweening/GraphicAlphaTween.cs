using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable alpha change for a UI Graphic; unlike GraphicFadeTween its alphas can be changed.
    /// </summary>
    public sealed class GraphicAlphaTween : ValueLerpTween<float>
    {
        Graphic _graphic;

        public GraphicAlphaTween(Graphic target, float startValue, float endValue, bool blockInputWhilePlaying = false)
            : base(startValue, endValue, blockInputWhilePlaying, false)
        {
            _graphic = target;
        }

        protected override float LerpUnclamped(float start, float end, float t) => Mathf.LerpUnclamped(start, end, t);

        protected override void Set(float value) => _graphic.SetAlpha(value);
    }
}
