/*
 * Keeps registries of enemies and players keyed by Unity instance ID. On each managed fixed
 * update, it gives every enemy the collider box of each live player so the enemy can try to enter
 * its aggro state. Registering an ID that is already present does nothing, and unregistering an
 * unknown entity is a no-op. Enable and Disable add and remove this object directly in the group's
 * Values set.
 */
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [Serializable]
    public sealed class CharacterEntityAggroSystem : IFixedUpdate
    {
        /// <summary>
        /// This public field is the group actually used by Enable and Disable; the FixedUpdateGroup
        /// property below throws if read.
        /// </summary>
        [SerializeField]
        public HashSetIFixedUpdate _fixedUpdateGroup;

        private const int ENEMY_ENTITY_INITIAL_CAPACITY = 32;
        private const int PLAYER_ENTITY_INITIAL_CAPACITY = 1;

        private readonly Dictionary<int, EnemyEntity> _enemyEntities = new Dictionary<int, EnemyEntity>(ENEMY_ENTITY_INITIAL_CAPACITY);
        private readonly Dictionary<int, PlayerEntity> _playerEntities = new Dictionary<int, PlayerEntity>(PLAYER_ENTITY_INITIAL_CAPACITY);

        /// <summary>
        /// Any caller that reads this property through IFixedUpdate gets NotImplementedException.
        /// </summary>
        public HashSetIFixedUpdate FixedUpdateGroup => throw new NotImplementedException("Meant only to satisfy IFixedUpdate, do not try to access this.");

        public void RegisterEnemyEntity(EnemyEntity entity)
        {
            int instanceID = entity.GetInstanceID();
            if (!_enemyEntities.ContainsKey(instanceID))
            {
                _enemyEntities.Add(instanceID, entity);
            }
        }

        public void RegisterPlayerEntity(PlayerEntity entity)
        {
            int instanceID = entity.GetInstanceID();
            if (!_playerEntities.ContainsKey(instanceID))
            {
                _playerEntities.Add(instanceID, entity);
            }
        }

        public void UnregisterEnemyEntity(EnemyEntity entity)
        {
            _enemyEntities.Remove(entity.GetInstanceID());
        }

        public void UnregisterPlayerEntity(PlayerEntity entity)
        {
            _playerEntities.Remove(entity.GetInstanceID());
        }

        public void Clear()
        {
            _enemyEntities.Clear();
            _playerEntities.Clear();
        }

        public void Enable()
        {
            _fixedUpdateGroup.Values.Add(this);
        }

        public void Disable()
        {
            _fixedUpdateGroup.Values.Remove(this);
        }

        public void ManagedFixedUpdate()
        {
            // Players are skipped if they are destroyed (Unity null), inactive, or have no
            // transform. Enemies get no such checks.
            foreach (var pair in _playerEntities)
            {
                PlayerEntity playerEntity = pair.Value;

                if (playerEntity == null) continue;
                if (!playerEntity.gameObject.activeInHierarchy) continue;
                if (playerEntity.transform == null) continue;

                BoxCollider2D entityCollider = playerEntity.Controller.BoxCollider;
                // The box is centered at local position plus collider offset. For example,
                // position (4,2), offset (0,0.5) and size (1,2) give a center of (4,2.5) and a
                // rect from (3.5,1.5) with size (1,2). Because it uses localPosition, the box is
                // in the parent's space.
                Vector2 entityPosition = playerEntity.transform.localPosition.XY() + entityCollider.offset;
                Rect playerBoundingBox = new Rect(entityPosition - entityCollider.size * 0.5f, entityCollider.size);

                foreach (var enemyPair in _enemyEntities)
                {
                    EnemyEntity enemyEntity = enemyPair.Value;

                    enemyEntity.TryActivateAggroState(playerBoundingBox);
                }
            }
        }
    }
}
