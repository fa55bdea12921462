/*
 * Animator state hook that, on entering its state, passes its configured animation state to the
 * EntityMeshRenderer on the animator object's first child, looking that renderer up once and
 * caching it.
 */
using UnityEngine;
using PelvaNix.Utilities.Rendering;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class ChatacterAnimationState : StateMachineBehaviour
    {
        [SerializeField]
        private DataStructures.Character.AnimationStates _state = default;

        private Rendering.EntityMeshRenderer _renderer;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            if (null == _renderer) _renderer = animator.transform.GetChild(0).GetComponent<Rendering.EntityMeshRenderer>();

            _renderer.SetState(_state);
        }
    }
}
