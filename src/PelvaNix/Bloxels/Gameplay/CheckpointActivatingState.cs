/*
 * Keeps at most one checkpoint animator marked active: entering this state sets the previous
 * holder's isActive float to 0 and its own to 1, records itself in a static shared by all
 * instances, and plays the checkpoint sound.
 */
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class CheckpointActivatingState : StateMachineBehaviour
    {
        private const string _ACTIVE_PARAMETER_NAME = "isActive";

        private static CheckpointActivatingState _ActiveState;

        private Animator _animator;

        private void OnDestroy()
        {
            // Clearing the static on destroy stops a later entry from writing to a destroyed
            // animator.
            if (this == _ActiveState) _ActiveState = null;
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            _animator = animator;

            if (_ActiveState != null) _ActiveState._animator.SetFloat(_ACTIVE_PARAMETER_NAME, 0);

            _animator.SetFloat(_ACTIVE_PARAMETER_NAME, 1);
            _ActiveState = this;

            PelvaNix.Utilities.SingletonComponent<SoundManager>.Instance.PlaySound(PelvaNix.Utilities.SingletonComponent<SoundManager>.Instance.checkpointActivated);
        }
    }
}
