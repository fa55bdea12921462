using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Utilities.Anim
{
    /// <summary>
    /// Sits beside an Animator and turns the animation events its clips call into UnityEvents, so
    /// objects elsewhere can react to an animation ending.
    /// </summary>
    public sealed class AnimationEventDispatcher : MonoBehaviour
    {
        public UnityEvent OnAnimationExit = new UnityEvent();

        /// <summary>
        /// Called by the animation event at the end of an exit clip.
        /// </summary>
        public void AnimationExit()
        {
            OnAnimationExit.Invoke();
        }
    }
}
