using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Character power-up: the player touching it becomes the block's character (kept in the
    /// checkpoint), with the swap animation from its old frame to the new one, and the block leaves
    /// the level.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PowerupCostumeSwap : EntityCollisionEventResponder
    {
        [SerializeField] private CharacterSwapAnimationController _characterSwapPrefab;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => PowerupCostumeSwap_HandleTriggerEnter;

        public void PowerupCostumeSwap_HandleTriggerEnter(Collider2D other)
        {
            Entity entity = EntityCollisionController.entity;
            Character character = ((entity as IBlockEntity)?.Data.block?.configData as PowerupCharacter)?.character;
            if (character == null) return;
            PlayerEntity player = other.GetComponentInParent<PlayerEntity>();
            if (player == null) return;

            // As the kiosk swaps a costume: the old frame is read before the renderer takes the new
            // character, since the animation runs from one to the other.
            var renderer = player.GetComponentInChildren<EntityMeshRenderer>(true);
            Frame oldFrame = renderer.CurrentFrame;
            renderer.SetAsset(character);
            (player.RendererComponent as DynamicEntityRenderer).Initialize(!character.States[(int)CharacterConfig.ActionState.DOUBLE_JUMP].IsEmpty());
            if (_characterSwapPrefab != null)
            {
                Instantiate(_characterSwapPrefab, player.transform.parent).Play(player, oldFrame, renderer.CurrentFrame);
            }
            GameState.Instance.SetCurrentCharacter(character);
            player.Initialize(character);
            SoundManager.Instance.PlaySound(SoundManager.Instance.powerUpSFX);
            entity.Unload(true);
        }
    }
}
