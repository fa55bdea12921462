/*
 * Restarts the game one second after this component starts. It counts down with unscaled time, so
 * the delay still runs while timeScale is 0, then restores timeScale to 1 and loads PreloadScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PelvaNix.Bloxels.ErrorReporting
{
    public class CrashRecovery : MonoBehaviour
    {
        private float _delayRestart;

        // Use this for initialization
        void Start()
        {
            _delayRestart = 1.0f;
        }

        // Update is called once per frame
        void Update()
        {
            if (_delayRestart > 0.0f)
            {
                _delayRestart = _delayRestart - Time.unscaledDeltaTime;
                if (_delayRestart <= 0.0f)
                {
                    Time.timeScale = 1;
                    SceneManager.LoadScene("PreloadScene");
                }
            }
        }
    }
}
