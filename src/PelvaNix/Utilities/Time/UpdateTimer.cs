using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    /// <summary>
    /// Per-object timer that runs only while enabled, on frame time: the Update counterpart of
    /// FixedUpdateTimer. Restart starts it (a negative override uses the serialized duration) and
    /// onTimerEnded is called once when the time is up.
    /// </summary>
    public class UpdateTimer : MonoBehaviour
    {
        public delegate void HandleTimerEnded();

        [SerializeField] FloatReference _duration;
        // Never ends before the first Restart.
        float _endTime = float.PositiveInfinity;

        public HandleTimerEnded onTimerEnded;

        public void Restart(float durationOverride = -1)
        {
            _endTime = UnityEngine.Time.time + (durationOverride < 0 ? (float)_duration : durationOverride);

            if (!enabled)
                enabled = true;
        }

        public void Stop() => enabled = false;

        /// <summary>
        /// Starts disabled when added in the editor, so the timer runs only after a Restart.
        /// </summary>
        void Reset() => enabled = false;

        void Update()
        {
            if (UnityEngine.Time.time >= _endTime)
            {
                enabled = false;
                onTimerEnded?.Invoke();
            }
        }
    }
}
