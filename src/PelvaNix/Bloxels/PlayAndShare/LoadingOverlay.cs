/*
 * Shows or hides a loading overlay, running its animator only while the overlay object is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class LoadingOverlay : MonoBehaviour
    {
        [SerializeField] private Animator _animator;

        public void Show()
        {
            gameObject.SetActive(true);
            _animator.enabled = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            _animator.enabled = false;
        }
    }
}
