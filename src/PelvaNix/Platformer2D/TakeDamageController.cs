/*
 * Tracks an entity's hit points and applies hits to it. Start fills current HP from starting HP.
 * TakeDamage applies knockback first. Then, unless a temporary invincibility window is open, it
 * subtracts HP, plays hit animations, reopens the window, kills the entity at zero or below, calls
 * Hit and spawns hit VFX. DisableInvincibility closes the window when the timer ends, through a
 * subscription held only while the component is enabled.
 */
using UnityEngine;

using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Platformer2D
{
    [DisallowMultipleComponent()]
    [RequireComponent(typeof(FixedUpdateTimer), typeof(EntityCollisionEventDispatcher))]
    public class TakeDamageController : MonoBehaviour
    {
        public Entity AttachedEntity => collisionController.entity;

        [SerializeField]
        protected IntReference startingHP;

        [SerializeField]
        protected IntReference currentHP;

        protected EntityCollisionEventDispatcher collisionController;

        [SerializeField] private FixedUpdateTimer _invincibilityTimer;
        /// <summary>
        /// When false, TakeDamage ignores any vfxOverride passed in and always uses hitVfxPrefab.
        /// </summary>
        [SerializeField] private bool _canUseHitVfxOverride = true;
        private bool _isTemporarilyInvincible;

        /// <summary>
        /// When set, every TakeDamage call bypasses the invincibility window, as if
        /// overrideInvincibility were passed.
        /// </summary>
        [SerializeField] protected bool alwaysOverrideInvincibility;

        [SerializeField] protected GameObject hitVfxPrefab;

        private void Awake()
        {
            collisionController = GetComponent<EntityCollisionEventDispatcher>();
        }

        private void Start()
        {
            ResetHP();
        }

        private void OnEnable()
        {
            _invincibilityTimer.onTimerEnded += DisableInvincibility;
        }

        private void OnDisable()
        {
            _invincibilityTimer.onTimerEnded -= DisableInvincibility;
        }

        public void DisableInvincibility()
        {
            _isTemporarilyInvincible = false;
        }

        /// <summary>
        /// Sets the Entity's current HP to their max HP.
        /// </summary>
        public void ResetHP()
        {
            currentHP.SetValue(startingHP.Value);
        }

        /// <summary>
        /// Adds HP up to the Entity's maximum HP.
        /// </summary>
        public void RecoverHP(int hp)
        {
            // Capped at startingHP: with 3 current, 5 recovered and 6 starting, HP becomes min(8,
            // 6) = 6.
            currentHP.SetValue(Mathf.Min(currentHP.Value + hp, startingHP.Value));
        }

        /// <summary>
        /// Sets the Entity's maximum HP and refills their current HP. 
        /// </summary>
        public void SetStartingHP(int hp)
        {
            startingHP.SetValue(hp);
            ResetHP();
        }

        /// <summary>
        /// Damages that Entity's HP and destroys them if they reach 0.
        /// </summary>
        public void TakeDamage(int HP, Vector3 contactPoint, GameObject vfxOverride = default, float xForce = default, float yForce = default, bool overrideInvincibility = false)
        {
            overrideInvincibility |= alwaysOverrideInvincibility;
            
            // Knockback comes before the invincibility check, so force still applies while
            // invincible. It is skipped when both components are zero or the entity is not dynamic.
            if(xForce != default || yForce != default)
            {
                if (collisionController.entity is DynamicEntity dynamicEntity)
                {
                    dynamicEntity.ApplyForce(new Vector2(xForce, yForce));
                }
            }

            // Hits land when no window is open, or at any time with override on; an override hit
            // still reopens and restarts the window.
            if (!_isTemporarilyInvincible | overrideInvincibility)
            {
                // Unlike RecoverHP there is no clamp here, so HP can go below zero.
                currentHP.ApplyChange(-HP);
                
                if (AttachedEntity.gameObject.layer != LayerMask.NameToLayer("Player"))
                {
                    collisionController.entity.RendererComponent.PlayAnimation("SquishAndBounce", EntityRenderer.SQUISH_LAYER);
                }
                
                collisionController.entity.RendererComponent.PlayAnimation("BlinkZPosition", EntityRenderer.DAMAGE_FX_LAYER);
                collisionController.entity.RendererComponent.PlayAnimation("Shake", EntityRenderer.EFFECTS_LAYER);

                _isTemporarilyInvincible = true;
                _invincibilityTimer.Restart();

                // Kill runs before Hit and the VFX spawn, and both of those still run for the
                // killed entity in the same call.
                if (currentHP.Value <= 0)
                {
                    collisionController.entity.Kill();
                }

                AttachedEntity.Hit();

                // The override is used only if it is non-null and allowed; otherwise hitVfxPrefab
                // is used, and nothing spawns if that is null too.
                GameObject vfxToUse = (vfxOverride != null && _canUseHitVfxOverride) ? vfxOverride : hitVfxPrefab;
                if (vfxToUse != null)
                {
                    // Parented to the entity's parent rather than to the entity itself.
                    Instantiate(vfxToUse, contactPoint, Quaternion.identity, AttachedEntity.transform.parent);
                }
            }
        }
    }
}
