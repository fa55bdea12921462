/*
 * Changes how dynamic entities move in water. When an entity is added, its velocity is scaled by
 * _entryDampeningFactor (0.5 halves it), and it is marked submerged with unlimited jumping. When
 * it is removed, both flags clear and the jumps of any AirJumpController on it are reset.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    public sealed class WaterDetector : MovementModifierOther
    {
        [SerializeField] private float _entryDampeningFactor = 0.5f;

        protected override void Start()
        {
            base.Start();
        }

        protected override void HandleFilterAdded(DynamicEntity entity)
        {
            entity.ScaleVelocity(_entryDampeningFactor);
            entity.unlimitedJumping = true;
            entity.submerged = true;
        }

        protected override void HandleFilterRemoved(DynamicEntity entity)
        {
            entity.unlimitedJumping = false;
            entity.submerged = false;

            entity.GetComponent<AirJumpController>()?.ResetRemainingJumps();
        }
    }
}
