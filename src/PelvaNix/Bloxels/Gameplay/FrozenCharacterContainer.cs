/*
 * Swaps a frozen character for an ice block that shows the character's current mesh, then later
 * restores the character. A static dictionary keyed by the character's instance ID keeps one block
 * per character. Freeze either spawns a block from the prefab or, if the ID is already present,
 * replays the freeze on the existing block. The public AnimatorNotify callbacks finish the cycle:
 * AnimatorNotifyScale settles the scale and plays the break-out sound, AnimatorNotifyUnFreeze
 * clears the entry, reactivates the character and emits shards, and AnimatorNotifyComplete
 * destroys the block.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Platformer2D;
using PelvaNix.Bloxels.Gameplay.Rendering;
using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class FrozenCharacterContainer : MonoBehaviour
    {
        private const string _FREEZE_ANIM_STATE_NAME = "FrozenCharacter-Freeze";

        [SerializeField] private MeshFilter _meshFilter = null;
        [SerializeField] private Animator _animator = null;
        [SerializeField] private ParticleSystem _breakOutParticles = null;
        [SerializeField] private AudioClip _sfxFreeze = null;
        [SerializeField] private AudioClip _sfxRefreeze = null;
        [SerializeField] private AudioClip _sfxBreakOut = null;

        /// <summary>
        /// Shared by all containers; an entry lives from Freeze until AnimatorNotifyUnFreeze, so a
        /// character hit again during that time is refrozen rather than given a second block.
        /// </summary>
        private static Dictionary<int, FrozenCharacterContainer> _frozenEntities = new Dictionary<int, FrozenCharacterContainer>();

        /// <summary>
        /// Holds int.MinValue until the static Freeze assigns the character's ID, which is the key
        /// removed on unfreeze.
        /// </summary>
        private int _entityID = int.MinValue;
        private MeshCache.CachedMesh _cachedMesh = null;
        /// <summary>
        /// Taken from the character's size config as 1, 2 or 3 on every axis, and every scale tween
        /// in this class returns to it.
        /// </summary>
        private Vector3 _originalScale;

        public CharacterEntity Entity { get; private set; }

        private void OnEnable()
        {
            // The animator follows gameplay-group activity, so the freeze timeline and its
            // animation callbacks pause while gameplay is inactive.
            UpdateManager.Instance.OnGameplayGroupActive.AddListener(FreezeController_HandleGameplayGroupActive);
        }

        private void OnDisable()
        {
            UpdateManager.Instance.OnGameplayGroupActive.RemoveListener(FreezeController_HandleGameplayGroupActive);
            // The mesh reference is released both here and in OnDestroy; _cachedMesh stays null
            // until Freeze runs, so a block that never froze anything skips the call.
            _cachedMesh?.UnregisterVisibleRendererReference(GetInstanceID(), Time.fixedTime);
        }

        private void OnDestroy()
        {
            _cachedMesh?.UnregisterVisibleRendererReference(GetInstanceID(), Time.fixedTime);
        }

        public static void Freeze(GameObject prefab, CharacterEntity entity)
        {
            int id = entity.GetInstanceID();

            if (_frozenEntities.TryGetValue(id, out FrozenCharacterContainer frozenContainer))
            {
                frozenContainer.ReFreeze();
                return;
            }

            entity.ResetRenderer();
            // The block is spawned at the renderer's position under the character's own parent, so
            // it shares the character's space.
            frozenContainer = Instantiate(prefab, entity.RendererComponent.transform.position, Quaternion.identity, entity.transform.parent).GetComponent<FrozenCharacterContainer>();
            frozenContainer.Entity = entity;
            frozenContainer._entityID = id;

            // For example, Double gives a scale of (2, 2, 2); an unlisted size throws before the
            // instance Freeze runs, so nothing is added to the dictionary.
            switch (entity.Config.size)
            {
                case Bloxels.DataStructures.CharacterConfig.Size.Normal:
                    frozenContainer._originalScale = new Vector3(1f, 1f, 1f);
                    break;

                case Bloxels.DataStructures.CharacterConfig.Size.Double:
                    frozenContainer._originalScale = new Vector3(2f, 2f, 2f);
                    break;

                case Bloxels.DataStructures.CharacterConfig.Size.Triple:
                    frozenContainer._originalScale = new Vector3(3f, 3f, 3f);
                    break;

                default:
                    throw new System.NotImplementedException("Size config not implemented for freeze: " + entity.Config.size.ToString());
            }

            frozenContainer.Freeze();
        }

        private void ReFreeze()
        {
            // Once the character object is destroyed, Entity compares equal to null and nothing is
            // replayed.
            if (Entity == null)
            {
                return;
            }

            SoundManager.Instance.PlaySound(_sfxRefreeze);
            // Bumps the current scale by 15% and tweens back to the size scale, which gives a pulse; any
            // running scale tween is killed first so they don't fight.
            transform.localScale *= 1.15f;
            transform.DOKill();
            transform.DOScale(_originalScale, 0.2f);

            // Restarts the freeze state from time 0 on layer 0, which pushes the break-out
            // callbacks back to the end of a fresh timeline.
            _animator.Play(_FREEZE_ANIM_STATE_NAME, 0, 0);
        }

        private void Freeze()
        {
            SoundManager.Instance.PlaySound(_sfxFreeze);
            // Dictionary.Add throws on a duplicate key; the static Freeze avoids that by checking
            // TryGetValue first.
            _frozenEntities.Add(_entityID, this);
            EntityMeshRenderer entityRenderer = Entity.RendererComponent.GetComponentInChildren<EntityMeshRenderer>(true);
            _cachedMesh = entityRenderer.CurrentCachedMesh;
            // The reference is registered under this container's instance ID, the same ID passed
            // to the unregister calls in OnDisable and OnDestroy.
            _cachedMesh.RegisterVisbleRendererReference(GetInstanceID());
            _meshFilter.mesh = _cachedMesh.SharedMesh;
            Vector3 currScale = _meshFilter.transform.localScale;
            // Copies the sign of the character's x scale onto the mesh, so a left-facing character
            // (x = -1) stays mirrored inside the ice.
            _meshFilter.transform.localScale = new Vector3(currScale.x * Mathf.Sign(Entity.transform.localScale.x), currScale.y, currScale.z);

            // Starts 15% above the size scale, e.g. 2 becomes 2.3, then settles back to the size scale.
            transform.localScale = _originalScale * 1.15f;
            transform.DOKill();
            transform.DOScale(_originalScale, 0.2f);

            // The character stays inactive while frozen until AnimatorNotifyUnFreeze switches it
            // back on.
            Entity.gameObject.SetActive(false);
        }

        private void FreezeController_HandleGameplayGroupActive(bool isActive)
        {
            _animator.enabled = isActive;
        }

        /// <summary>
        /// Called from an animation event; returns to the size scale before breaking out.
        /// </summary>
        public void AnimatorNotifyScale()
        {
            // Tweens are killed before the null check, so the scale tween stops even when the
            // character is already gone.
            transform.DOKill();

            if (Entity == null)
            {
                return;
            }

            transform.DOScale(_originalScale, 0.2f);
            SoundManager.Instance.PlaySound(_sfxBreakOut);
        }

        public void AnimatorNotifyUnFreeze()
        {
            // The entry is removed before the null check, so a destroyed character still leaves
            // the dictionary, and clearing the mesh empties the block.
            _frozenEntities.Remove(_entityID);
            _meshFilter.mesh = null;

            if (Entity == null)
            {
                return;
            }

            Entity.gameObject.SetActive(true);
            Entity.ResetRenderer();
            Entity.RendererComponent.PlayAnimation("SquishAndBounce", 3);
            EmitShards();
        }

        private void EmitShards()
        {
            // Emits four shards, one from each corner at ±6/13 units. Each one is pushed outward
            // in x, with the upper pair rising up to twice as fast as the lower pair. The first
            // shard keeps the default rotation, and the rest are rotated 90, 180 and -90 degrees.
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

            float velocityX = 0.5f;
            float velocityY = 2f;
            float velocityY2 = 1f;

            emitParams.position = new Vector3(-6/13f, 6/13f, -0.1f);
            emitParams.velocity = new Vector3(-velocityX * GetRandom(), velocityY * GetRandom(), 0);
            _breakOutParticles.Emit(emitParams, 1);

            emitParams.position = new Vector3(6/13f, 6/13f, -0.1f);
            emitParams.velocity = new Vector3(velocityX * GetRandom(), velocityY * GetRandom(), 0);
            emitParams.rotation3D = new Vector3(0, 0, 90);
            _breakOutParticles.Emit(emitParams, 1);

            emitParams.position = new Vector3(6/13f, -6/13f, -0.1f);
            emitParams.velocity = new Vector3(velocityX * GetRandom(), velocityY2 * GetRandom(), 0);
            emitParams.rotation3D = new Vector3(0, 0, 180);
            _breakOutParticles.Emit(emitParams, 1);


            emitParams.position = new Vector3(-6/13f, -6/13f, -0.1f);
            emitParams.velocity = new Vector3(-velocityX * GetRandom(), velocityY2 * GetRandom(), 0);
            emitParams.rotation3D = new Vector3(0, 0, -90);
            _breakOutParticles.Emit(emitParams, 1);
        }

        private float GetRandom()
        {
            // Returns a value from 1 to 2.5; for example, a draw of 0.6 gives 1.6, so an upper
            // shard rises at 3.2.
            return Random.Range(0, 1.5f) + 1;
        }

        public void AnimatorNotifyComplete()
        {
            // Only the ice block is destroyed, because the character was reactivated in
            // AnimatorNotifyUnFreeze.
            Destroy(gameObject);
        }
    }
}
