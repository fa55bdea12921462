/*
 * Fires projectiles for a character when its alternate input is pressed, limited by a fire delay
 * and a maximum number alive at once. Enable(controller, config, prefab) must run first: it copies
 * the config and sizes the ring of slots that hold live projectiles. Launch picks a free slot,
 * spawns the prefab at the edge of the character's collider and passes the slot index to the
 * projectile, which hands it back through OnProjectileDied so the slot is cleared and the live
 * count falls. At the limit, the projectile in the next slot can be force-removed instead of
 * refusing the shot.
 */
using UnityEngine;
using UnityEngine.Events;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class ProjectileLaunchController : MonoBehaviour, IFixedUpdate
    {
        [SerializeField] private HashSetIFixedUpdate _fixedUpdateGroup;

        /// <summary>
        /// Raised by Enable().
        /// </summary>
        public readonly UnityEvent OnLaunchEnabled = new UnityEvent();
        /// <summary>
        /// Raised by Disable().
        /// </summary>
        public readonly UnityEvent OnLaunchDisabled = new UnityEvent();

        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;

        private CharacterEntity _controller;
        private GameObject _projectilePrefab;

        private UnityTimeCache _unityTime;
        private int _maxSimultenousProjectiles;
        private float _fireDelay;
        private bool _replacesOldest;
        private float _lifetime;

        /// <summary>
        /// Starts at 0, so the first shot needs the cached time to exceed the fire delay.
        /// </summary>
        private float _lastTimeFired;
        /// <summary>
        /// Live projectiles; raised in Launch and lowered only by OnProjectileDied.
        /// </summary>
        private int _currentProjectileCount = 0;
        /// <summary>
        /// Ring of maxSimultaneous slots; null marks a free slot.
        /// </summary>
        private ProjectileEntity[] _bulletStream;
        /// <summary>
        /// Next slot to try; wraps back to 0.
        /// </summary>
        private int _currentProjectileIndex = 0;

        /// <summary>
        /// Also run by Unity as the editor Reset message; disables the component and clears the
        /// fire time, slots and slot index.
        /// </summary>
        private void Reset()
        {
            enabled = false;
            _lastTimeFired = 0f;
            for (int i = 0; i < _bulletStream.Length; i++) {
                _bulletStream[i] = null;
            }
            _currentProjectileIndex = 0;
        }

        private void OnEnable()
        {
            UpdateManager.Instance.AddListenerDelayed(_fixedUpdateGroup, this);
        }

        private void OnDisable()
        {
            UpdateManager.Instance.RemoveListenerDelayed(_fixedUpdateGroup, this);
        }

        /// <summary>
        /// Copies the config into fields and allocates a new slot array, replacing any earlier one,
        /// then enables.
        /// </summary>
        public void Enable(CharacterEntity controller, CharacterConfigAssets.ProjectileConfigGroup config, GameObject projectilePrefab)
        {
            _unityTime = UnityTimeCache.Instance;
            _controller = controller;
            _maxSimultenousProjectiles = config.maxSimultaneous;
            _fireDelay = config.fireDelay;
            _replacesOldest = config.replacesOldest;
            _lifetime = config.lifetime;
            _projectilePrefab = projectilePrefab;
            _bulletStream = new ProjectileEntity[_maxSimultenousProjectiles];
            _currentProjectileIndex = 0;
            Enable();
        }

        public void Enable()
        {
            // Setting enabled fires OnEnable, which adds this component to its fixed-update group.
            enabled = true;
            OnLaunchEnabled?.Invoke();
        }

        public void Disable()
        {
            enabled = false;
            OnLaunchDisabled?.Invoke();
        }

        public void ManagedFixedUpdate()
        {
            if (_controller.alternateInput.pressedThisFrame) {
                // Consumed before Launch, so the press counts once even when the delay or the
                // limit refuses the shot.
                _controller.alternateInput.pressedThisFrame = false;
                Launch();
            }
        }

        public void Launch()
        {
            // Refuses shots until strictly more than _fireDelay has passed: with a 0.25 delay and
            // a shot at 1.00, a press at 1.25 is refused and one at 1.26 fires.
            if (_unityTime.time - _lastTimeFired <= _fireDelay) {
                return;
            }
            

            // At the limit, either refuse or free the slot at the current index. For
            // ProjectileEntityNormal, ForceRemove runs HandleDeath, which calls OnProjectileDied,
            // clearing that slot and lowering the count, so the increment below leaves the count
            // at the limit.
            if (_currentProjectileCount >= _maxSimultenousProjectiles) {
                if (_replacesOldest) {
                    if (_bulletStream[_currentProjectileIndex] != null) {
                        _bulletStream[_currentProjectileIndex].ForceRemove();
                    }
                } else {
                    return;
                }
            }

            // Projectiles can die out of order, so skip slots still held by a live projectile.
            for (int i = 0; i < _maxSimultenousProjectiles && _bulletStream[_currentProjectileIndex] != null; i++) {
                // At most one full lap: with slots [A, null, C] and index 0 the index stops at 1;
                // when every slot is full it ends back where it began.
                _currentProjectileIndex = (_currentProjectileIndex + 1) % _maxSimultenousProjectiles;
            }

            // Time of this shot, used by the delay check on the next press.
            _lastTimeFired = _unityTime.time;

            _currentProjectileCount++;

            Vector2 colliderSize = _controller.Controller.BoxCollider.size;

            // Side view: the facing comes from the sign of the horizontal scale, and the spawn
            // point is half the collider width that way; a width of 1 facing left gives x = -0.5.
            float xDirection = Mathf.Sign(_controller.transform.localScale.x);
            float xOffsetMultiplier = colliderSize.x * 0.5f;
            float x = xOffsetMultiplier * xDirection;

            Vector2 facingDirection = new Vector2(xDirection, 0f);

            if (_controller.IsEnemy) {
                // For ProjectileEntityNormal this adds an upward push scaled by its Y magnitude;
                // only the side-view path keeps it, since the top-down branch replaces
                // facingDirection.
                facingDirection.y = 1f;
            }

            Vector2 aggregateOffsetDelta = new Vector2(x, 0f);

            // Top-down replaces both vectors according to the eight facings. Offsets use full
            // half-extents on each axis, so diagonal shots spawn at a collider corner: a 1×2
            // collider facing UpLeft spawns at (-0.5, 1) with direction (-0.707, 0.707) after
            // normalizing. A facing outside these eight keeps the side-view x offset and
            // direction, with no vertical part.
            if (_controller.Controller.IsTopDown) {
                float yDirection = 0f;
                float y = 0f;
                if (_controller.CurrentFacingDirection == Direction.Up) {
                    yDirection = 1f;
                    xDirection = 0f;
                    x = 0f;
                    y = colliderSize.y * 0.5f * yDirection;
                } else if (_controller.CurrentFacingDirection == Direction.Down) {
                    yDirection = -1f;
                    xDirection = 0f;
                    x = 0f;
                    y = colliderSize.y * 0.5f * yDirection;
                } else if (_controller.CurrentFacingDirection == Direction.Left) {
                    yDirection = 0f;
                    xDirection = -1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = 0f;
                } else if (_controller.CurrentFacingDirection == Direction.Right) {
                    yDirection = 0f;
                    xDirection = 1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = 0f;
                } else if (_controller.CurrentFacingDirection == Direction.UpLeft) {
                    yDirection = 1f;
                    xDirection = -1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = colliderSize.y * 0.5f * yDirection;
                } else if (_controller.CurrentFacingDirection == Direction.UpRight) {
                    yDirection = 1f;
                    xDirection = 1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = colliderSize.y * 0.5f * yDirection;
                } else if (_controller.CurrentFacingDirection == Direction.DownLeft) {
                    yDirection = -1f;
                    xDirection = -1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = colliderSize.y * 0.5f * yDirection;
                } else if (_controller.CurrentFacingDirection == Direction.DownRight) {
                    yDirection = -1f;
                    xDirection = 1f;
                    x = colliderSize.x * 0.5f * xDirection;
                    y = colliderSize.y * 0.5f * yDirection;
                }

                facingDirection = new Vector2(xDirection, yDirection);
                if (facingDirection.sqrMagnitude > 0f) {
                    facingDirection.Normalize();
                }
                aggregateOffsetDelta = new Vector2(x, y);
            }

            // Spawned under the character's parent rather than under the character; the prefab's
            // root must carry a ProjectileEntity for GetComponent.
            ProjectileEntity weapon = Instantiate(
                _projectilePrefab,
                _controller.transform.position + new Vector3(aggregateOffsetDelta.x, aggregateOffsetDelta.y, 0f),
                Quaternion.identity,
                _controller.transform.parent
            ).GetComponent<ProjectileEntity>();

            // Launch runs right after instantiation and receives the slot index the projectile
            // hands back when it dies.
            weapon.Launch(this, facingDirection, _controller.Velocity, _lifetime, _currentProjectileIndex);
            // Stores into the chosen slot, then moves the index on; with 3 slots, storing at 2
            // wraps the index to 0.
            _bulletStream[_currentProjectileIndex++] = weapon;
            if (_currentProjectileIndex >= _maxSimultenousProjectiles) {
                _currentProjectileIndex = 0;
            }
        }

        /// <summary>
        /// Called by a dying projectile: clears its slot and frees one place under the limit.
        /// </summary>
        public void OnProjectileDied(int index)
        {
            _bulletStream[index] = null;
            _currentProjectileCount--;
        }
    }
}
