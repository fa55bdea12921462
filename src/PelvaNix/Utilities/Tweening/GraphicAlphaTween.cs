using DG.Tweening;
using UnityEngine;
using PelvaNix.UI;
using UnityEngine.UI;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable alpha change for a UI Graphic; unlike GraphicFadeTween its alphas can be changed. The
    /// tween drives a 0..1 progress value and the value is lerped from it, so start and end can be
    /// replaced through ChangeValues without rebuilding the tween.
    /// </summary>
    public sealed class GraphicAlphaTween : RecyclableTween
    {
        Graphic _graphic;
        float _startValue;
        float _endValue;
        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public GraphicAlphaTween(Graphic target, float startValue, float endValue, bool blockInputWhilePlaying = false) : base(blockInputWhilePlaying)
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

        void Set(float value) => _graphic.SetAlpha(value);
    }
}
