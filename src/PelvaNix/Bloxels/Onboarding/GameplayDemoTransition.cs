using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.Onboarding
{
    /// <summary>
    /// Full-screen transition driven by animation events that raise start, cover and complete.
    /// </summary>
    [DisallowMultipleComponent, RequireComponent(typeof(Animator))]
    public class GameplayDemoTransition : MonoBehaviour
    {

        [SerializeField] Canvas _canvas;

        [SerializeField] Animator _animator;

        [SerializeField] string _startingClipName;

        public UnityEvent OnTransitionStart;

        public UnityEvent OnCover;

        public UnityEvent OnTransitionComplete;

        bool _animationComplete;

        /// <summary>
        /// Deactivating in LateUpdate lets the animator finish the frame that raised the completion
        /// event before the object is switched off.
        /// </summary>
        void LateUpdate()
        {
            // need to do this after animations have updated
            if (_animationComplete)
            {
                _canvas.gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Plays the transition animation.
        /// </summary>
        public void Play()
        {
            _animationComplete = false;
            gameObject.SetActive(true);
            _canvas.gameObject.SetActive(true);
            // reset the animation
            _animator.Play(_startingClipName, -1, 0);

        }

        /// <summary>
        /// Invokes the OnTransitionStart event.
        /// </summary>
        public void AnimatorNotifyTransitionStart()
        {
            OnTransitionStart?.Invoke();
        }

        /// <summary>
        /// Invokes the OnCover event.
        /// </summary>
        public void AnimatorNotifyCover()
        {
            OnCover?.Invoke();
        }

        /// <summary>
        /// Invokes the OnTransitionComplete event.
        /// </summary>
        public void AnimatorNotifyTransitionComplete()
        {
            // Set before invoking so a handler calling Play resets the flag and the transition is
            // not hidden in LateUpdate.
            _animationComplete = true;
            OnTransitionComplete?.Invoke();
        }
    }
}
