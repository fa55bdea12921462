using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Character power-up: the player touching it becomes the block's character (kept in the
    /// checkpoint) and the block leaves the level.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PowerupCostumeSwap : EntityCollisionEventResponder
    {
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => PowerupCostumeSwap_HandleTriggerEnter;

        public void PowerupCostumeSwap_HandleTriggerEnter(Collider2D other)
        {
            Entity entity = EntityCollisionController.entity;
            Character character = ((entity as IBlockEntity)?.Data.block?.configData as PowerupCharacter)?.character;
            if (character == null) return;
            PlayerEntity player = other.GetComponentInParent<PlayerEntity>();
            if (player == null) return;

            player.Initialize(character);
            player.RendererComponent.GetComponentInChildren<Rendering.EntityMeshRenderer>(true)?.SetAsset(character);
            GameState.Instance.SetCurrentCharacter(character);
            SoundManager.Instance.PlaySound(SoundManager.Instance.powerUpSFX);
            entity.Unload(true);
        }
    }
}
