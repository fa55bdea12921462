using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable alpha change for a CanvasGroup. The tween drives a 0..1 progress value and the value
    /// is lerped from it, so start and end can be replaced through ChangeValues without rebuilding the
    /// tween.
    /// </summary>
    public sealed class CanvasGroupAlphaTween : RecyclableTween
    {
        CanvasGroup _canvasGroup;
        float _startValue;
        float _endValue;
        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public CanvasGroupAlphaTween(CanvasGroup target, float startValue, float endValue, bool blockInputWhilePlaying = false, bool useUnscaledTime = false) : base(blockInputWhilePlaying)
        {
            _canvasGroup = target;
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
        public void ChangeValues(float startValue, float endValue, bool play = false)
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
        void SetToCurrentValue() => Set(Mathf.LerpUnclamped(_startValue, _endValue, _currentTweenValue));

        void Set(float value) => _canvasGroup.alpha = value;
    }
}
