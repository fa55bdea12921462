/*
 * Keeps a single ClassifierDebugManager: Awake stores the first one in the static Instance and
 * destroys the GameObject of any later duplicate.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Capture.Bloxels2.Debugging
{
    public class ClassifierDebugManager : MonoBehaviour
    {
        #region singleton
        public static ClassifierDebugManager Instance;
        private static bool _InitComplete;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.Log("Instance of ClassifierDebugManager already exists. Destroying the duplicate.");
                Destroy(this.gameObject);
                return;
            }

            // The static flag is never cleared, so after the first initialization no later Awake
            // assigns Instance.
            if (_InitComplete)
            {
                return;
            }

            Instance = this;

            _InitComplete = true;
        }
        #endregion

    }
}
