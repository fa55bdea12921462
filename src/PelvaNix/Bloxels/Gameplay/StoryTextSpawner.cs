/*
 * Reacts to the player entering and leaving a story block's trigger. On entry, if the block's
 * StoryText has text or a checkpoint, a floating bubble is spawned on the entity. If the player
 * also overlaps the inner box collider, a block with text is registered in GameState for reading,
 * and a checkpoint block becomes the current checkpoint. On exit the block is unregistered and the
 * bubble shrinks away; HandleInteractWithNPC removes the bubble at once when the text is opened.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class StoryTextSpawner : EntityCollisionEventResponder
    {
        [SerializeField]
        private FloatingTextBubble _floatingTextBubblePrefab;
        [SerializeField]
        private BoxCollider2D _boxCollider;
        public BoxCollider2D BoxCollider => _boxCollider;
        [SerializeField]
        private ContactFilter2D _contactFilter2D;
        [SerializeField]
        private Collider2DArray _colliderArray;
        
        private FloatingTextBubble _currentFloatingTextBubble;


        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler =>
            StoryTextSpawner_HandleTriggerEnter;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerExitHandler =>
            StoryTextSpawner_HandleTriggerExit;

        /// <summary>
        /// True when the inner box overlaps at least one collider that matches _contactFilter2D;
        /// the hits are written into _colliderArray.
        /// </summary>
        public bool InnerColliderHit()
        {
            return _boxCollider.OverlapCollider(_contactFilter2D, _colliderArray) > 0;
        }
        
        public void StoryTextSpawner_HandleTriggerEnter(Collider2D other)
        {
            if (other.CompareTag("Player") == false)
            {
                return;
            }
            
            // attachedEntity is taken to be a StoryEntity, and configData that is not a StoryText
            // ends the handler.
            var storyEntity = attachedEntity as StoryEntity;
            var storyText = storyEntity.Data.block.configData as StoryText;
            
            if (storyText == null)
            {
                return;
            }
            
            var hasCheckpointGround = storyText.checkpoint == StoryText.Checkpoint.ON;
            var hasNPCText = string.IsNullOrEmpty(storyText.text) == false;

            
            if (hasCheckpointGround == false && hasNPCText == false)
            {
                return;
            }
            
            // The bubble appears on entering the outer trigger, before the inner-collider check,
            // so it shows even when the inner box is not touched.
            HandleApproachNPC(storyEntity, storyText, _floatingTextBubblePrefab);

            if (InnerColliderHit() == true)
            {

                if (hasNPCText == true)
                {
                    GameState.Instance.RegisterStoryBlock(attachedEntity as StoryEntity);
                }

                if (hasCheckpointGround == true)
                {
                    // A checkpoint at the same place means the stored location equals the entity's
                    // local position floored to a point. Only a different location moves the
                    // checkpoint and plays the bubble's activation; with no checkpoint yet, the
                    // first one is set without telling the bubble.
                    if (GameState.Instance.LastCheckpointData != null)
                    {

                        // If we do not currently have a checkpoint at this location...
                        if (GameState.Instance.LastCheckpointData.checkpointLocation !=
                            storyEntity.transform.localPosition.FloorToPoint())
                        {
                            _currentFloatingTextBubble.HandleCheckpointActivated();

                            GameState.Instance.SetCheckpoint(storyEntity.transform.localPosition);
                            
                        }
                    }
                    else
                    {
                        GameState.Instance.SetCheckpoint(storyEntity.transform.localPosition);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs only for the player leaving, like the enter handler.
        /// </summary>
        private void StoryTextSpawner_HandleTriggerExit(Collider2D other)
        {
            if (other.CompareTag("Player") == false)
            {
                return;
            }

            GameState.Instance.UnregisterStoryBlock(attachedEntity as StoryEntity);
            HandleLeaveNPC();
        }

        private void HandleApproachNPC(StoryEntity entity, StoryText storyText, FloatingTextBubble floatingTextBubble)
        {
            // Unity's bool check treats a destroyed bubble as missing, so after
            // HandleInteractWithNPC destroys it, a later entry spawns a new bubble even though the
            // field still holds the old reference.
            if (_currentFloatingTextBubble)
            {
                return;
            }

            _currentFloatingTextBubble = Instantiate(_floatingTextBubblePrefab);
            // Parented at local zero so that the bubble follows the block.
            _currentFloatingTextBubble.transform.SetParent(entity.transform);
            _currentFloatingTextBubble.transform.localPosition = Vector3.zero;
            
            _currentFloatingTextBubble.Initialize(
                // Has checkpoint
                storyText.checkpoint == StoryText.Checkpoint.ON,
            
                // Is checkpoint activated
                GameState.Instance.LastCheckpointData != null &&
                GameState.Instance.LastCheckpointData.checkpointLocation == entity.transform.localPosition.FloorToPoint(),
            
                // Has text
                string.IsNullOrEmpty(storyText.text) == false
            );
        }

        /// <summary>
        /// Removes the bubble at once, unlike the shrink in HandleLeaveNPC; the field is left
        /// holding the destroyed object.
        /// </summary>
        public void HandleInteractWithNPC()
        {
            if (_currentFloatingTextBubble != null)
            {
                Destroy(_currentFloatingTextBubble.gameObject);
            }
        }
        
        private void HandleLeaveNPC()
        {
            if (_currentFloatingTextBubble != null)
            {
                // Clearing the field lets the next entry spawn a fresh bubble while this one
                // animates out.
                _currentFloatingTextBubble.ShrinkAndDestroy();
                _currentFloatingTextBubble = null;
            }
        }
    }
}
