/*
 * Fires a callback once after a span of fixed-step time. The update manager ticks it through a
 * listener group instead of Unity's FixedUpdate. Restart records the start from the shared time
 * cache, computes the end and joins the group. Each managed tick checks the end and then advances
 * an internal clock by the fixed delta. Stop leaves the group.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    public sealed class ManagedFixedUpdateTimer : MonoBehaviour, IFixedUpdate
    {
        public delegate void HandleTimerEnded();

        [SerializeField] HashSetIFixedUpdate _updateGroup;
        UnityTimeCache _time;

        [SerializeField] FloatReference _duration;

        float _startTime;
        float _currentTime;
        float _endTime;

        bool _active;

        public HandleTimerEnded onTimerEnded;

        public HashSetIFixedUpdate FixedUpdateGroup => _updateGroup;

        public float Duration => _endTime - _startTime;

        public void Restart(float durationOverride = -1)
        {
            _time = UnityTimeCache.Instance;

            _startTime = _currentTime = _time.fixedTime;

            if (durationOverride < 0)
                _endTime = _startTime + _duration;
            else
                _endTime = _startTime + durationOverride;

            _active = true;
            UpdateManager.Instance.AddListenerDelayed(_updateGroup, this);
        }

        public void Stop()
        {
            _active = false;
            UpdateManager.Instance.RemoveListenerDelayed(_updateGroup, this);
        }

        public void ManagedFixedUpdate()
        {
            // _active keeps the callback from firing again on a tick that still arrives after
            // Stop. The check runs before the clock advances, so a zero duration fires on the
            // first tick.
            if (_active && _currentTime >= _endTime)
            {
                onTimerEnded();
                Stop();
            }

            _currentTime += _time.fixedDeltaTime;
        }
    }
}
