/*
 * Shows and hides an animated indicator and exposes its container rect to other code. The animator
 * state named by _animationHash plays on Show and on Unity's Start. Hide stops playback and
 * deactivates the object, while Stop only stops playback.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class ScreenshotIndicator : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private RectTransform _container;

        [SerializeField]
        private string _animationHash = "ScreenshotIndicator";

        public RectTransform Rect
        {
            get { return _container; }
        }

        public void Show()
        {
            _animator.Play(_animationHash);
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            _animator.StopPlayback();
            gameObject.SetActive(false);
        }

        public void Stop()
        {
            _animator.StopPlayback();
        }

        public void Start()
        {
            _animator.Play(_animationHash);
        }
    }
}
