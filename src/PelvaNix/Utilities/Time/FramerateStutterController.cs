/*
 * While enabled, simulates an unsteady frame rate by picking a new random target frame rate every
 * frame. When disabled, it restores the configured target and the previous vSync setting.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    public class FramerateStutterController : MonoBehaviour
    {
        [SerializeField] int _targetFrameRate = 60;
        int _previousVSyncCount = default;

        void OnEnable()
        {
            Application.targetFrameRate = _targetFrameRate;
            _previousVSyncCount = QualitySettings.vSyncCount;
            // Unity ignores targetFrameRate while vSync is on, so vSync is turned off here.
            QualitySettings.vSyncCount = 0;
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so with a target of 60 each frame's
        /// target falls between 5 and 59.
        /// </summary>
        void Update() => Application.targetFrameRate = Random.Range(5, _targetFrameRate);

        void OnDisable()
        {
            Application.targetFrameRate = _targetFrameRate;
            QualitySettings.vSyncCount = _previousVSyncCount;
        }
    }
}
