/*
 * Each press of the entity's air-jump action spends one extra jump and calls Jump, and a press
 * with none left does nothing. While enabled, the controller holds the entity's air-jump action
 * slot. Each landing refills the count.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Gives its entity a number of extra jumps in the air, given back on landing.
    /// </summary>
    [RequireComponent(typeof(DynamicEntity))]
    public sealed class AirJumpController : MonoBehaviour
    {
        [SerializeField] private int _extraJumpCount;
        private int _remainingJumps;
        private DynamicEntity _entity;

        public int RemainingJumps => _remainingJumps;

        private void Awake()
        {
            _entity = GetComponent<DynamicEntity>();
            // The count starts full, so the first press in the air works before any landing.
            _remainingJumps = _extraJumpCount;
        }

        private void OnEnable()
        {
            _entity.SetAirJumpPressedAction(TryAirJump);
            _entity.OnBecameGrounded.AddListener(ResetRemainingJumps);
        }

        private void OnDisable()
        {
            _entity.ResetAirJumpPressedAction();
            _entity.OnBecameGrounded.RemoveListener(ResetRemainingJumps);
        }

        public void SetExtraJumpCount(int count)
        {
            _extraJumpCount = count;
            // The count is refilled at once, so a new count takes effect even in mid-air.
            ResetRemainingJumps();
        }

        public void ResetRemainingJumps()
        {
            _remainingJumps = _extraJumpCount;
        }

        private void TryAirJump()
        {
            if (_remainingJumps <= 0) return;
            _remainingJumps--;
            _entity.Jump();
        }
    }
}
