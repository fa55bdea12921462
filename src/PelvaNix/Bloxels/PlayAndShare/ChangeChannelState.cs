/*
 * Plays the configured clip through the shared sound manager whenever the animator enters the
 * state carrying this behaviour.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class ChangeChannelState: StateMachineBehaviour
	{
        [SerializeField]
        private AudioClip _audioClip;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
            SoundManager.Instance.PlaySound(_audioClip);
        }
	}
}
