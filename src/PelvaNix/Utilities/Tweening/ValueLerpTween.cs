using DG.Tweening;

namespace PelvaNix.Utilities.Tweening
{
    /// <summary>
    /// Replayable change of one value, shared by the value tweens. The tween drives a 0..1 progress
    /// value and the value is lerped from it, so start and end can be replaced through ChangeValues
    /// without rebuilding the tween.
    /// </summary>
    public abstract class ValueLerpTween<T> : RecyclableTween
    {
        T _startValue;
        T _endValue;
        float _currentTweenValue;

        TweenCallback _handleUpdate;

        public T EndValue => _endValue;

        protected ValueLerpTween(T startValue, T endValue, bool blockInputWhilePlaying, bool useUnscaledTime) : base(blockInputWhilePlaying)
        {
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
                .SetUpdate(useUnscaledTime)
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        /// <summary>
        /// Replaces the values and rewinds to the start without killing the tween; it plays only
        /// when play is true.
        /// </summary>
        public void ChangeValues(T startValue, T endValue, bool play = false)
        {
            _startValue = startValue;
            _endValue = endValue;
            _currentTweenValue = 0;
            tween.Rewind();

            if (play)
                tween.Play();
        }

        /// <summary>
        /// Unclamped, so that eases overshooting 1 carry the value past the end value.
        /// </summary>
        protected abstract T LerpUnclamped(T start, T end, float t);

        protected abstract void Set(T value);

        void SetToStartValue() => Set(_startValue);
        void SetToEndValue() => Set(_endValue);
        void SetToCurrentValue() => Set(LerpUnclamped(_startValue, _endValue, _currentTweenValue));
    }
}
