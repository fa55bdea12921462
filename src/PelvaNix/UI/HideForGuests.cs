/*
 * Deactivates this game object at Start when the session's user role is Guest.
 */
using UnityEngine;
using PelvaNix.Bloxels;

namespace PelvaNix.UI
{
    public sealed class HideForGuests : MonoBehaviour
    {
        private void Start()
        {
            if(UserSessionPrefs.Role == UserSessionPrefs.UserRole.Guest) {
                gameObject.SetActive(false);
            }
        }
    }
}
