using UnityEngine;

namespace PelvaNix.Utilities
{
    /// <summary>
    /// Cycles a property of target through values, one step (from a value to the next) per
    /// _stepDuration seconds, wrapping round. With _interpolate set the subclass blends between the
    /// two values of the step in InterpolateValues; otherwise each step sets its value.
    /// AdjustTimeScale speeds the cycle up or down.
    /// </summary>
    public abstract class PropertyCycler<T, TProperty> : MonoBehaviour
    {
        [SerializeField] protected T target;
        [SerializeField] protected TProperty[] values = new TProperty[0];
        [SerializeField] private float _stepDuration = 0.5f;
        [SerializeField] private bool _interpolate;

        private int _currentIndex;
        private float _stepProgress;
        private float _timeScale = 1f;

        protected TProperty CurrentValue => values[_currentIndex];
        protected TProperty NextValue => values[(_currentIndex + 1) % values.Length];

        /// <summary>How far the current step is, from 0 to 1.</summary>
        protected float StepProgress => _stepProgress;

        public void AdjustTimeScale(float timeScale) => _timeScale = timeScale;

        /// <summary>
        /// Starts again from the first value; with resetTimeScale the normal speed comes back.
        /// </summary>
        public void Restart(bool resetTimeScale)
        {
            if (resetTimeScale)
                _timeScale = 1f;
            _currentIndex = 0;
            _stepProgress = 0f;
            ApplyCurrent();
        }

        private void Update()
        {
            if (values.Length == 0 || _stepDuration <= 0f)
                return;

            _stepProgress += UnityEngine.Time.deltaTime * _timeScale / _stepDuration;
            while (_stepProgress >= 1f)
            {
                _stepProgress -= 1f;
                _currentIndex = (_currentIndex + 1) % values.Length;
            }
            ApplyCurrent();
        }

        private void ApplyCurrent()
        {
            if (values.Length == 0)
                return;

            if (_interpolate)
                InterpolateValues();
            else
                SetProperty(CurrentValue);
        }

        protected abstract void InterpolateValues();
        protected abstract void SetProperty(TProperty value);
    }
}
