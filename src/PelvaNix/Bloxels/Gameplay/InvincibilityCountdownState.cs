/*
 * Sets isInvincible on entering its animator state and counts the configured duration down by
 * frame time on each state update, clearing the flag once the timer reaches zero; a 2 s duration
 * at 60 fps clears it after about 120 updates.
 */
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class InvincibilityCountdownState : StateMachineBehaviour
    {
        [SerializeField]
        private FloatVariable _duration = default;

        private float _timer;

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            _timer -= Time.deltaTime;

            if (_timer <= 0) animator.SetBool("isInvincible", false);
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            animator.SetBool("isInvincible", true);
            _timer = _duration.Value;
        }
    }
}
