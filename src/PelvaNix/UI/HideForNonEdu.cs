/*
 * Deactivates this game object at Start unless UserSessionPrefs reports an active edu session.
 */
using UnityEngine;
using PelvaNix.Bloxels;

namespace PelvaNix.UI
{
    public sealed class HideForNonEdu : MonoBehaviour
    {
        private void Start()
        {
            if (!UserSessionPrefs.HasActiveEduSession()) {
                gameObject.SetActive(false);
            }
        }
    }
}
