using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable colour change for a UI Graphic that can run on unscaled time and tells its end
    /// colour. The tween drives a 0..1 progress value and the value is lerped from it, so start and end
    /// can be replaced through ChangeValues without rebuilding the tween.
    /// </summary>
    public sealed class BetterGraphicColorTween : RecyclableTween
    {
        Graphic _graphic;
        Color _startValue;
        Color _endValue;
        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public Color EndValue => _endValue;

        public BetterGraphicColorTween(Graphic target, Color startValue, Color endValue, bool blockInputWhilePlaying = false, bool useUnscaledTime = false) : base(blockInputWhilePlaying)
        {
            _graphic = target;
            _startValue = startValue;
            _endValue = endValue;

            OnStart += SetToStartValue;
            OnComplete += SetToEndValue;

            _handleUpdate = SetToCurrentValue;

            _currentTweenValue = 0;

            // Unit duration of 1 second; Replay sets the speed through timeScale.
            tween = DOTween
                .To(() => _currentTweenValue,
                    x => _currentTweenValue = x,
                    1, 1)
                .OnUpdate(_handleUpdate)
                .SetUpdate(useUnscaledTime)
                .Pause();

            FinishTweenInitialization();
        }

        /// <summary>
        /// Replaces the values and rewinds to the start without killing the tween; it plays only
        /// when play is true.
        /// </summary>
        public void ChangeValues(Color startValue, Color endValue, bool play = false)
        {
            _startValue = startValue;
            _endValue = endValue;
            _currentTweenValue = 0;
            tween.Rewind();

            if (play)
                tween.Play();
        }

        void SetToStartValue() => Set(_startValue);
        void SetToEndValue() => Set(_endValue);
        void SetToCurrentValue() => Set(Color.LerpUnclamped(_startValue, _endValue, _currentTweenValue));

        void Set(Color value) => _graphic.color = value;
    }
}
