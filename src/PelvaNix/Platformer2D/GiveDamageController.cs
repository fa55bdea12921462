/*
 * Turns trigger-enter and collision-enter events from the base responder into damage or healing
 * requests. Each contact must pass a direction filter. TryGiveDamage then skips excluded layers,
 * uses the sign of damagePerHit to pick which TakeDamageController to affect, computes a hit point
 * and a knockback force, and queues the result in a PhysicsEventCache rather than applying it
 * directly. When recoil is on, the attached entity is pushed the opposite way. Only enter events
 * have handlers here, so the stay and exit flags subscribe nothing.
 */
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.Gameplay;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent]
    public sealed class GiveDamageController : EntityCollisionEventResponder
    {
        #region Member
            #region Configuration
            [SerializeField] private int damagePerHit = 1;
            #endregion

            #region Internal
            /// <summary>
            /// Resolved by name in Awake. LayerMask.NameToLayer returns -1 for an unknown name, and
            /// -1 matches no object's layer.
            /// </summary>
            private int __ProjectileLayer;
            private int __EnemyProjectileLayer;
            #endregion

            #region Serialized Fields

            [SerializeField] private PhysicsEventCache _eventCache;
            [SerializeField] private CollisionDirectionFilter _collisionDirectionFilter;
            [SerializeField] private FloatReference _knockBackMagnitude;
            [SerializeField] private bool _recoil;
            [SerializeField] private FloatReference _recoilDampeningFactor;
            [SerializeField] private LayerMaskVariable _excludedLayers;
            #endregion
        #endregion

        /// <summary>
        /// True unless the knockback magnitude is approximately zero, as judged by the shared Math
        /// helper.
        /// </summary>
        public bool HasKnockBack { get { return !Math.ApproximatelyEqual((float)_knockBackMagnitude, 0f); } }

        #region Delegates
            /// <summary>
            /// Picked up by the base class's registration when the matching inspector flags are
            /// set.
            /// </summary>
            protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => GiveDamageController_HandleTriggerEnter;
            protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => GiveDamageController_HandleCollisionEnter;
            private GameObject _hitVfxOverride;
        #endregion

        protected override void Awake()
        {
            base.Awake();
            __ProjectileLayer = LayerMask.NameToLayer("Projectile");
            __EnemyProjectileLayer = LayerMask.NameToLayer("EnemyProjectile");
        }

        public void SetDamagePerHit(int dmg)
        {
            damagePerHit = dmg;
        }

        // Delegate
        private void GiveDamageController_HandleCollisionEnter(Collision2D collision)
        {
            // The filter gets both this entity's collider and the other collider; a rejected
            // contact ends here.
            if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, collision.collider)) { return; }

            TryGiveDamage(collision.collider);
        }

        // Delegate
        private void GiveDamageController_HandleTriggerEnter(Collider2D other)
        {
            if (!_collisionDirectionFilter.CheckValidCollision(EntityCollisionController.Collider, other)) { return; }

            TryGiveDamage(other);
        }

        public void TryGiveDamage(Collider2D other)
        {
            // exclude layers
            if ((_excludedLayers.Value.value & (1 << other.gameObject.layer)) != 0)
            {
                return;
            }

            // A damagePerHit of zero leaves this null, so the method returns below without
            // damaging or healing.
            var takeDamageController = default(TakeDamageController);
            var damage = damagePerHit;

            if (damage > 0)
            {
                // get the target's damage component
                takeDamageController = other.GetComponent<TakeDamageController>();
            }
            else if (damage < 0)
            {
                // we need to heal the thing that we've collided with; the damage stays negative, which applies as a heal
                // Healing goes to a projectile it hits. Any other contact heals the attached
                // entity, which must then be a CharacterEntity or the cast throws.
                if (other.gameObject.layer == __ProjectileLayer || other.gameObject.layer == __EnemyProjectileLayer)
                {
                    takeDamageController = other.GetComponent<TakeDamageController>();
                }
                else
                {
                    // heal self
                    takeDamageController = ((CharacterEntity)attachedEntity).TakeDamageController;
                }
            }

            if (takeDamageController == null)
            {
                return;
            }

            // Points from this entity to the target's entity. When healing self, both are the
            // same, so dir is zero; Normalize leaves a zero vector as zero, so the force is zero
            // and any recoil is zero.
            var dir = takeDamageController.AttachedEntity.transform.position - attachedEntity.transform.position;
            // The ray is built before normalizing. Unity's Ray normalizes its direction itself, so
            // the enter value below is a distance along a unit vector.
            var ray = new Ray(attachedEntity.transform.position, dir);
            dir.Normalize();

            // Stays at zero when the ray misses the other collider's bounds.
            var hitPoint = Vector3.zero;
            {
                var bounds = other.bounds;
                var enter = 0f;
                if (bounds.IntersectRay(ray, out enter))
                {
                    hitPoint = attachedEntity.transform.position + (dir * enter);
                }
            }

            // Knockback is the unit direction scaled by the magnitude. Direction (1,0) with
            // magnitude 3 gives a force of (3,0).
            var force = (Vector2)(dir * _knockBackMagnitude);

            // The request is queued rather than applied. The VFX override is null unless
            // SetHitVFXOverride was called.
            _eventCache.AddDamageEvent(takeDamageController, damage, hitPoint, _hitVfxOverride, force.x, force.y);

            if (_recoil)
            {
                ApplyRecoil(dir);
            }
        }

        /// <summary>
        /// The argument is already unit length, so the recoil size depends only on the two scale
        /// factors.
        /// </summary>
        private void ApplyRecoil(Vector2 normalizedDamageForce)
        {
            var recoilForce = normalizedDamageForce * -1;

            var entity = attachedEntity as DynamicEntity;
            // Direction (1,0) with knockback 4 and dampening 0.5 gives (-2,0). The attached entity
            // must be a DynamicEntity for this call to reach it.
            entity.ApplyForce(recoilForce * _knockBackMagnitude * _recoilDampeningFactor, true);

            // Plays the "Bounce" state on the effects layer so the recoil shows without
            // interrupting the base-layer animation.
            entity.RendererComponent.PlayAnimation("Bounce", EntityRenderer.EFFECTS_LAYER);
        }

        public void SetHitVFXOverride(GameObject vfxPrefab)
        {
            _hitVfxOverride = vfxPrefab;
        }
    }
}
