/*
 * Freezes whatever this entity touches on the chosen layers, reacting to both trigger-enter and
 * collision-enter events. Each qualifying hit first queues a 100-point damage event against this
 * object's own TakeDamageController, placed on its collider's leading edge. A hazard then gets a
 * scale punch, while a character, or the character already held in a frozen block, is passed to
 * FrozenCharacterContainer.Freeze.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class FreezeController : Platformer2D.EntityCollisionEventResponder
    {
        [SerializeField] private Platformer2D.PhysicsEventCache _eventCache = null;
        [SerializeField] private GameObject _frozenCharacterPrefab = null;
        [SerializeField] private LayerMask _freezeLayers = default;

        protected override Platformer2D.EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => FreezeController_HandleTriggerEnter;
        protected override Platformer2D.EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => FreezeController_HandleCollisionEnter;

        private void FreezeController_HandleTriggerEnter(Collider2D other)
        {
            TryFreeze(other);
        }

        private void FreezeController_HandleCollisionEnter(Collision2D collision)
        {
            TryFreeze(collision.collider);
        }

        private void TryFreeze(Collider2D other)
        {
            // The test passes only when the other object's layer bit is already set in the mask;
            // for example, layer 8 against a mask value of 256 leaves the value unchanged, so the
            // freeze goes ahead.
            if (_freezeLayers.value != (_freezeLayers.value | (1 << other.gameObject.layer)))
            {
                return;
            }

            Bounds bounds = GetComponent<Collider2D>().bounds;
            Vector3 contactPoint = bounds.center;
            // The point moves to the side the entity is travelling toward, and because Mathf.Sign
            // returns 1 for zero, a still entity uses its right edge.
            contactPoint.x += bounds.extents.x * Mathf.Sign((attachedEntity as Platformer2D.DynamicEntity).Velocity.x);
            _eventCache.AddDamageEvent(GetComponent<Platformer2D.TakeDamageController>(), 100, contactPoint);
            Platformer2D.Entity entity = other.GetComponentInParent<Platformer2D.Entity>();

            if (entity is HazardEntity)
            {
                entity.RendererComponent.PlayAnimation("PunchScale", 1);
                return;
            }

            // Hitting an existing ice block resolves to the character inside it, so that freeze is
            // renewed rather than ignored.
            CharacterEntity character = entity as CharacterEntity ?? other.GetComponentInParent<FrozenCharacterContainer>()?.Entity;

            if (character == null)
            {
                return;
            }

            FrozenCharacterContainer.Freeze(_frozenCharacterPrefab, character);
        }
    }
}
