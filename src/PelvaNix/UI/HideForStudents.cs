/*
 * Deactivates this game object at Start only when an edu session is active and the user's role is
 * Student.
 */
using UnityEngine;
using PelvaNix.Bloxels;

namespace PelvaNix.UI
{
    public sealed class HideForStudents : MonoBehaviour
    {
        private void Start()
        {
            if (UserSessionPrefs.HasActiveEduSession() && UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student) {
                gameObject.SetActive(false);
            }
        }
    }
}
