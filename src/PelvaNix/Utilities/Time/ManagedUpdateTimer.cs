/*
 * Fires a callback once after a span of frame time. The update manager ticks it through an update
 * group. Restart records the start from the shared time cache, computes the end and joins the
 * group. Each managed tick checks the end, then adds the frame delta to an internal clock. Stop
 * leaves the group.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    public sealed class ManagedUpdateTimer : MonoBehaviour, IUpdate
    {
        public delegate void HandleTimerEnded();

        [SerializeField] HashSetIUpdate _updateGroup;
        UnityTimeCache _time;

        [SerializeField] FloatReference _duration;

        float _startTime;
        float _currentTime;
        float _endTime;

        bool _active;

        public HandleTimerEnded onTimerEnded;

        public HashSetIUpdate UpdateGroup => _updateGroup;

        public float Duration => _endTime - _startTime;

        public void Restart(float durationOverride = -1)
        {
            _time = UnityTimeCache.Instance;

            _startTime = _currentTime = _time.time;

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

        public void ManagedUpdate()
        {
            // _active keeps the callback from firing twice if ticks still arrive after Stop. With
            // a 1 second duration at 0.25 seconds per frame, the check passes on the fifth tick,
            // once the clock reaches 1.
            if (_active && _currentTime >= _endTime)
            {
                onTimerEnded();
                Stop();
            }

            _currentTime += _time.deltaTime;
        }
    }
}
