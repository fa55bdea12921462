/*
 * A plain, non-component timer that fires a callback after a span of fixed-step time, optionally
 * repeating. The update manager ticks it through a fixed-update group. Start records the start
 * time, computes the end and joins the group. Each managed tick checks the end and advances an
 * internal clock. Stop or Dispose leaves the group.
 */
using PelvaNix.Utilities.Variables;
using System;

namespace PelvaNix.Utilities.Time
{
    public sealed class SimpleManagedFixedUpdateTimer : IFixedUpdate, IDisposable
    {
        public delegate void HandleTimerEnded();

        HashSetIFixedUpdate _fixedUpdateGroup;
        UnityTimeCache _time;

        float _startTime;
        float _currentTime;
        float _endTime;

        bool _active;
        bool _repeating;

        public HandleTimerEnded onTimerEnded;

        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;

        public FloatReference Duration { get; private set; }

        public SimpleManagedFixedUpdateTimer(HashSetIFixedUpdate fixedUpdateGroup, UnityTimeCache timeCache, FloatReference duration, HandleTimerEnded callback, bool repeating = false)
        {
            _fixedUpdateGroup = fixedUpdateGroup;
            _time = timeCache;
            Duration = duration;
            onTimerEnded = callback;
            _repeating = repeating;
        }

        /// <summary>
        /// Runs only for repeat cycles. It restarts the cycle at the current fixed time with the
        /// full Duration, so a temporary override passed to Start affects only the first cycle.
        /// </summary>
        void UpdateStartAndEndTime()
        {
            _startTime = _currentTime = _time.fixedTime;
            _endTime = _startTime + Duration;
        }

        public void Start(float temporatyDurationOverride = -1)
        {
            // Start reads the shared cache instance, replacing the one given to the constructor.
            _time = UnityTimeCache.Instance;

            _startTime = _currentTime = _time.fixedTime;

            if (temporatyDurationOverride < 0)
                _endTime = _startTime + Duration;
            else
                _endTime = _startTime + temporatyDurationOverride;

            _active = true;
            UpdateManager.Instance.AddListenerDelayed(_fixedUpdateGroup, this);
        }

        public void Stop()
        {
            _active = false;
            UpdateManager.Instance.RemoveListenerDelayed(_fixedUpdateGroup, this);
        }

        public void ManagedFixedUpdate()
        {
            if (_active && _currentTime >= _endTime)
            {
                onTimerEnded();
                if (!_repeating)
                    Stop();
                else
                {
                    // Example: with Duration 2 and Start(0.5) at fixed time 10, the callback fires
                    // near 10.5 and then about every 2 seconds. The return skips the delta so the
                    // new cycle's clock begins at its own start time.
                    UpdateStartAndEndTime();
                    return;
                }
            }

            _currentTime += _time.fixedDeltaTime;
        }

        public void Dispose()
        {
            if (_active)
                Stop();
        }
    }
}
