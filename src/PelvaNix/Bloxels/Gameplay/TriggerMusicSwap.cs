/*
 * When the player touches a block whose trigger data is a music change, plays the music choice
 * stored in that data. A trigger contact counts only if it passes the base class's collider check
 * and its collider sits under a PlayerEntity. A collision counts only if its collider is tagged
 * "Player". A one-time trigger asks GameState whether its block position has already fired and
 * records it after playing. Other music triggers replay each time they are touched.
 */
using UnityEngine;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class TriggerMusicSwap : Trigger
    {
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler
        {
            get { return TriggerMusicSwap_HandleTriggerEnter; }
        }

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler
        {
            get { return TriggerMusicSwap_HandleCollisionEnter; }
        }

        private void TriggerMusicSwap_HandleTriggerEnter(Collider2D col2d)
        {
            if (!IsTouchingCorrectCollider()) return;

            if (col2d.GetComponentInParent<PlayerEntity>()) TriggerEvent();
        }

        private void TriggerMusicSwap_HandleCollisionEnter(Collision2D collision)
        {
            TriggerEvent(collision.collider.tag);
        }

        private void TriggerEvent(string colliderTag)
        {
            if (colliderTag == "Player") TriggerEvent();
        }

        private void TriggerEvent()
        {
            GameState state = GameState.Instance;
            // The block's local position is the key GameState uses to remember one-time triggers,
            // so two blocks at the same local position share one record.
            Vector3 localPos = attachedEntity.transform.localPosition;

            IBlockEntity blockEntitiy = attachedEntity as IBlockEntity;
            // Blocks without ChangeMusicTriggerData do nothing.
            if (blockEntitiy == null) return;
             
            ChangeMusicTriggerData trigger = blockEntitiy.Data.block.triggerData as ChangeMusicTriggerData;
            if (trigger == null) return;

            if (trigger.IsOneTimeUse)
            {
                if (!state.HasUsedOneTimeMusicTriggerAtLocation(localPos))
                {
                    SoundManager.Instance.PlayMusic(trigger.Params.musicChoice);
                    // The trigger is marked only after PlayMusic, and only on its first use.
                    state.SetUsedOneTimeMusicTrigger(localPos);
                }
            }
            else
            {
                SoundManager.Instance.PlayMusic(trigger.Params.musicChoice);
            }
        }
    }
}
