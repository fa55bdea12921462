using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Health power-up: the player touching it recovers the block's recovery points (up to its
    /// starting health) and the block leaves the level.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PowerupHealthPack : EntityCollisionEventResponder
    {
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => PowerupHealthPack_HandleTriggerEnter;

        public void PowerupHealthPack_HandleTriggerEnter(Collider2D other)
        {
            Entity entity = EntityCollisionController.entity;
            PowerupHealth health = (entity as IBlockEntity)?.Data.block?.configData as PowerupHealth;
            if (health == null) return;
            PlayerEntity player = other.GetComponentInParent<PlayerEntity>();
            if (player == null) return;

            player.TakeDamageController.RecoverHP(health.recoveryPoints);
            SoundManager.Instance.PlaySound(SoundManager.Instance.powerUpHealthSFX);
            entity.Unload(true);
        }
    }
}
