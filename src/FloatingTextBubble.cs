/*
 * Sets a bubble's animator parameters and destroys the bubble's GameObject when the animation
 * dispatcher reports an animation exit. Initialize sets the checkpoint and text flags, while
 * HandleCheckpointActivated and ShrinkAndDestroy fire triggers; destruction waits for the exit
 * event instead of happening directly.
 */
using UnityEngine;
using PelvaNix.Utilities.Anim;

public sealed class FloatingTextBubble : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private AnimationEventDispatcher _animationEventDispatcher;

    public const string ACTIVATE_ANIMATOR_PARAMETER = "activateCheckpoint";
    public const string IS_ACTIVE_ANIMATOR_PARAMETER = "isActive";
    public const string HIDE_ANIMATOR_PARAMTER = "hide";
    public const string HAS_TEXT_ANIMATOR_PARAMETER = "hasText";
    public const string HAS_CHECKPOINT_ANIMATOR_PARAMETER = "hasCheckpoint";

    private void OnEnable()
    {
        // The listener follows the enabled state, so a disabled bubble is not destroyed by exit
        // events.
        _animationEventDispatcher.OnAnimationExit.AddListener(DestroySelf);
    }

    private void OnDisable()
    {
        _animationEventDispatcher.OnAnimationExit.RemoveListener(DestroySelf);
    }

    public void Initialize(bool hasCheckpoint, bool isActiveCheckpoint, bool hasText)
    {
        // isActive is an animator float set to 1 or 0, while the other two parameters are bools.
        _animator.SetFloat(IS_ACTIVE_ANIMATOR_PARAMETER,  isActiveCheckpoint ? 1 : 0);
        _animator.SetBool(HAS_CHECKPOINT_ANIMATOR_PARAMETER, hasCheckpoint);
        _animator.SetBool(HAS_TEXT_ANIMATOR_PARAMETER, hasText);
    }

    public void ShrinkAndDestroy()
    {
        _animator.SetTrigger(HIDE_ANIMATOR_PARAMTER);
    }

    public void HandleCheckpointActivated()
    {
        _animator.SetTrigger(ACTIVATE_ANIMATOR_PARAMETER);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }
}
