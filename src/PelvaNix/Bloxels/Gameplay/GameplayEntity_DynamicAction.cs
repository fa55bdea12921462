/*
 * ActionEntity is a static entity whose pickup availability is switched by the tag on its
 * collision object, and which can hand its collider to a colliding ActionEntityTracker.
 * BlockEntityData binds a Block to the entity's mesh renderers and owning entity. Its Initialize
 * must run before the overlay methods, because they read the entity it stores.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class ActionEntity : StaticEntity, IBlockEntity, IBloxelsEntity
    {
        [SerializeField]
        private BlockEntityData _data;
        public BlockEntityData Data => _data;
        [SerializeField]
        private GameObject _collision;
        public GameObject Collision => _collision;

        public const string TAG_PICK_UP = "CanPickUp";
        public const string TAG_CANNOT_PICK_UP = "Untagged";

        public void InitializeEntity(GameplayController controller)
        {
        }

        public void UninitializeEntity()
        {
        }

        /// <summary>
        /// Interactable sets the collision object's tag to "CanPickUp"; otherwise the tag reverts
        /// to "Untagged".
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            _collision.tag = interactable ? TAG_PICK_UP : TAG_CANNOT_PICK_UP;
        }

        /// <summary>
        /// This passes this entity's collision collider to the tracker on the object it hit, if
        /// that object has one; otherwise it does nothing.
        /// </summary>
        public void ForceInteraction(Collision2D collision)
        {
            var tracker = collision.collider.GetComponent<ActionEntityTracker>();
            if (tracker != null)
            {
                tracker.ProcessincomingCollider(_collision.GetComponent<Collider2D>());
            }
        }
    }

    [System.Serializable]
    public class BlockEntityData
    {
        /// <summary>
        /// NonSerialized means block is not stored with the asset and is set only at runtime by
        /// Initialize.
        /// </summary>
        [System.NonSerialized]
        public Block block;
        public EntityMeshRenderer entityMeshRenderer, overlayMeshRenderer;

        protected Entity attachedEntity;

        /// <summary>
        /// Player-colored blocks animate with phase sync OFF, and all others with sync ON. Player
        /// characters also initialize their renderer with whether the DOUBLE_JUMP state has
        /// content. The child Trigger, included even when inactive, is enabled only when the block
        /// has trigger data. The method ends with SetOverlay(null), which hides the overlay.
        /// </summary>
        public virtual void Initialize(Block block, Entity entity)
        {
            this.block = block;
            entityMeshRenderer.SetAsset(block.Asset, (BlockColor)block.blockColor == BlockColor.Player
                ? Rendering.SyncAnimationPhase.OFF : Rendering.SyncAnimationPhase.ON);
            attachedEntity = entity;
            if (block.Asset is Character && (BlockColor)block.blockColor == BlockColor.Player)
            {
                Character character = block.Asset as Character;
                (attachedEntity.RendererComponent as DynamicEntityRenderer).Initialize(!character.States[(int)CharacterConfig.ActionState.DOUBLE_JUMP].IsEmpty());
            }
            var trigger = attachedEntity.gameObject.GetComponentInChildren<Trigger>(true);
            if (trigger)
            {
                trigger.enabled = block.triggerData != null;
            }
            SetOverlay(null);
        }

        public void ShowOverlay()
        {
            attachedEntity.RendererComponent.SetOverlayVisible();
        }

        public void HideOverlay()
        {
            attachedEntity.RendererComponent.SetOverlayInvisible();
        }

        /// <summary>
        /// If no overlay renderer is assigned, this does nothing at all, including not hiding the
        /// overlay.
        /// </summary>
        public void SetOverlay(Asset overlayAsset)
        {
            if (overlayMeshRenderer)
            {
                if (overlayAsset != null)
                {
                    ShowOverlay();
                    overlayMeshRenderer.SetAsset(overlayAsset, Rendering.SyncAnimationPhase.ON);
                    return;
                }
                HideOverlay();
            }
        }
    }
}
