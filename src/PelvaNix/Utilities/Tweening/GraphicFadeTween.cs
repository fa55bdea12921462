/*
 * Fades a UI Graphic's alpha from a start value to an end value. It tweens the alpha itself and
 * applies it on every update, and the start and complete events snap it to the exact endpoints.
 * The tween lasts one unit of time, and RecyclableTween sets the real length.
 */
using DG.Tweening;
using PelvaNix.UI;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class GraphicFadeTween : RecyclableTween
    {
        float _currentAlpha;
        Graphic _graphic;
        float _startAlpha;
        float _endAlpha;

        TweenCallback _handleUpdate;

        public GraphicFadeTween(Graphic graphic, float startValue, float endvalue, bool blockInputWhilePlaying) : base(blockInputWhilePlaying)
        {
            _graphic = graphic;
            _startAlpha = startValue;
            _endAlpha = endvalue;

            OnStart += SetAlphaToStartValue;
            OnComplete += SetAlphaToEndValue;

            // The alpha begins at the start value, so the tween runs from start to end.
            _currentAlpha = startValue;
            _handleUpdate = SetAlphaToCurrentValue;

            tween = DOTween
                .To(() => _currentAlpha,
                    x => _currentAlpha = x,
                    endvalue, 1)
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        void SetAlphaToStartValue() => _graphic.SetAlpha(_startAlpha);
        void SetAlphaToEndValue() => _graphic.SetAlpha(_endAlpha);
        void SetAlphaToCurrentValue() => _graphic.SetAlpha(_currentAlpha);
    }
}
