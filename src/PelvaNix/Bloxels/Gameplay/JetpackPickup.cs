/*
 * Turns a jetpack power-up tile into a worn jetpack. On trigger entry it checks that the tile's
 * block is configured as a jetpack power-up and that the touching collider belongs to a player. It
 * then creates the jetpack, tells the game state which block gave it, plays the power-up sound and
 * unloads the tile.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Jetpack power-up: the player touching it gets a jetpack unless one is already worn, and the
    /// block leaves the level.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class JetpackPickup : EntityCollisionEventResponder
    {
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => JetpackPickup_HandleTriggerEnter;

        public void JetpackPickup_HandleTriggerEnter(Collider2D other)
        {
            Entity entity = EntityCollisionController.entity;
            Block block = (entity as IBlockEntity)?.Data.block;
            if (!(block?.configData is PowerupJetpack)) return;
            PlayerEntity player = other.GetComponentInParent<PlayerEntity>();
            // Passing true also finds an inactive jetpack, so a player who already carries one,
            // even a disabled one, does not get a second.
            if (player == null || player.GetComponentInChildren<Jetpack>(true) != null) return;

            PrefabFactory.CreateJetpack(player);
            GameState.Instance.NotifyJetpackPickedUp(player, block);
            SoundManager.Instance.PlaySound(SoundManager.Instance.powerUpSFX);
            entity.Unload(true);
        }
    }
}
