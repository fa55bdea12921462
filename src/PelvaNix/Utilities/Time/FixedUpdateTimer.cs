/*
 * Fires a callback once after a span of fixed-step time. The component's enabled flag is its
 * running state: Restart computes an end time from the shared time cache and enables the
 * component, and FixedUpdate fires the callback and disables the component once cached fixed time
 * reaches that end.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    public class FixedUpdateTimer : MonoBehaviour
    {
        public delegate void HandleTimerEnded();

        UnityTimeCache _time;

        [SerializeField] FloatReference _duration;
        float _endTime;

        public HandleTimerEnded onTimerEnded;

        public void Restart(float durationOverride = -1)
        {
            _time = UnityTimeCache.Instance;

            // A negative override, including the default -1, falls back to the serialized
            // duration. An override of 0 fires on the first FixedUpdate after the restart.
            if (durationOverride < 0)
                _endTime = _time.fixedTime + _duration;
            else
                _endTime = _time.fixedTime + durationOverride;

            if (!enabled)
                enabled = true;
        }

        public void Stop() => enabled = false;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so a new timer
        /// starts disabled.
        /// </summary>
        void Reset() => enabled = false;

        void FixedUpdate()
        {
            if (_time.fixedTime >= _endTime)
            {
                onTimerEnded();
                enabled = false;
            }
        }
    }
}
