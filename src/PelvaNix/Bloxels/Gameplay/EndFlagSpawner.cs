/*
 * On trigger enter by a Player-tagged collider, checks two things: that the attached entity's
 * block config is a StoryEndFlag, and that _boxCollider currently overlaps something passing the
 * contact filter. If both hold, it notifies the game state that the game has ended, passing the
 * flag's vfx value as a byte.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class EndFlagSpawner : EntityCollisionEventResponder
    {
        [SerializeField]
        private BoxCollider2D _boxCollider;
        [SerializeField]
        private ContactFilter2D _contactFilter2D;
        [SerializeField]
        private Collider2DArray _colliderArray;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => EndFlagSpawner_HandleTriggerEnter;

        public void EndFlagSpawner_HandleTriggerEnter(Collider2D other)
        {
            if (!other.CompareTag("Player"))
                return;

            var storyEntity = attachedEntity as StoryEntity;
            ConfigData configData = storyEntity.Data.block.configData;

            if (!(configData is StoryEndFlag))
                return;

            // OverlapCollider returns how many colliders it wrote into the array, so zero means
            // nothing matching the filter overlaps the box.
            if (_boxCollider.OverlapCollider(_contactFilter2D, _colliderArray) == 0)
                return;

            HandleEndFlag(storyEntity, configData as StoryEndFlag);
        }

        private void HandleEndFlag(StoryEntity entity, StoryEndFlag endFlagConfig)
        {
            GameState.Instance.NotifyGameEnd((byte)endFlagConfig.vfx);
        }
    }
}
