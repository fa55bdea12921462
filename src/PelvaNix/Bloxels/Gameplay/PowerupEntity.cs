/*
 * Powerup block that switches between a collectible pickup and plain terrain. SetCollectible swaps
 * the collision layer and enables or disables the jetpack, health and costume-swap components
 * together with the sparkle particles. ForceInteraction hands a collider to all three components'
 * trigger handlers directly, without a physical contact. The initialization hooks do nothing.
 */
using UnityEngine;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class PowerupEntity : StaticEntity, IBlockEntity
    {
        [SerializeField] private BlockEntityData _data;

        [SerializeField] private PowerupDropFX _powerupDropFx;
        [SerializeField] private JetpackPickup _attachedJetpackPickup;
        [SerializeField] private PowerupHealthPack _attachedHealthPowerup;
        [SerializeField] private PowerupCostumeSwap _attachedCostumeSwapPowerup;
        [SerializeField] private ParticleSystem _sparkleFX;

        public BlockEntityData Data => _data;
        public PowerupDropFX PowerupDropFx => _powerupDropFx;


        public void InitializeEntity(GameplayController controller)
        {
        }

        public void UninitializeEntity()
        {
        }

        public void SetCollectible(bool collectible)
        {
            if (collectible) {
                // Layers are looked up by name, and all three pickup components are switched
                // together with the particles.
                SetCollisionLayer(LayerMask.NameToLayer("Collectible"));
                _attachedJetpackPickup.enabled = true;
                _attachedHealthPowerup.enabled = true;
                _attachedCostumeSwapPowerup.enabled = true;
                _sparkleFX.Play();
            } else {
                SetCollisionLayer(LayerMask.NameToLayer("Terrain"));
                _attachedJetpackPickup.enabled = false;
                _attachedHealthPowerup.enabled = false;
                _attachedCostumeSwapPowerup.enabled = false;
                _sparkleFX.Stop();
            }
        }
        public void ForceInteraction(Collider2D other)
        {
            // All three handlers receive the same collider, in this order.
            _attachedJetpackPickup.JetpackPickup_HandleTriggerEnter(other);
            _attachedHealthPowerup.PowerupHealthPack_HandleTriggerEnter(other);
            _attachedCostumeSwapPowerup.PowerupCostumeSwap_HandleTriggerEnter(other);
        }
    }
}
