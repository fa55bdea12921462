/*
 * Turns the carrier's alternate-input press into an action-block interaction with the tracker's
 * closest entity, checked each managed fixed step while the component is enabled. OnEnable and
 * OnDisable add it to and remove it from its fixed-update group. In top-down levels the block is
 * pushed one cell in the facing direction; otherwise it is lifted and carried above the carrier.
 * Both paths spawn a fresh copy of the action-block prefab and unload the original entity only
 * when that copy is set up, so the copy replaces it.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay
{
	public sealed class EntityPickupController : MonoBehaviour, IFixedUpdate
    {
        [SerializeField] private GameObject _actionBlockPrefab;
        [SerializeField] private HashSetIFixedUpdate _fixedUpdateGroup;

        [SerializeField] private DynamicEntity _carrier;
        [SerializeField] private ActionEntityTracker _tracker;

        [SerializeField] private AudioClip _pickupSfx;
        [SerializeField] private AudioClip _pushSfx;

        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;

        private void OnEnable()
        {
            UpdateManager.Instance.AddListenerDelayed(_fixedUpdateGroup, this);    
        }

        private void OnDisable()
        {
            UpdateManager.Instance.RemoveListenerDelayed(_fixedUpdateGroup, this);    
        }

        public void ManagedFixedUpdate()
        {
            if (_carrier.alternateInput.pressedThisFrame) {
                // TryCarry parents a copy named exactly like the prefab under the carrier, so
                // finding that child means a block is already carried; the press is then ignored
                // and left set.
                if (_carrier.transform.Find(_actionBlockPrefab.name) == null) {
                    // Clearing the flag before acting means anything reading it later in this step
                    // sees no press.
                    _carrier.alternateInput.pressedThisFrame = false;
                    RunActionBlockProcedure(_tracker.ClosestEntity);
                }
            }
        }

        /// <summary>
        /// A null entity or one without data ends silently. The engine mode picks push or carry,
        /// and Unload(true) on the original runs only on success, so a refused push or a failed
        /// setup leaves the original in place.
        /// </summary>
        private void RunActionBlockProcedure(ActionEntity actionEntity)
        {
            if (actionEntity == null || actionEntity.Data == null) {
                return;
            }
            if (_carrier.Controller.IsTopDown ? TryPush(actionEntity) : TryCarry(actionEntity.Data.block)) {
                actionEntity.Unload(true);
            }
        }

        /// <summary>
        /// Computes a one-cell target in the block's local (parent) space from the carrier's
        /// facing, floors it to a cell and asks GameState whether a pushed block may go there.
        /// Diagonals try the horizontal step first and then the vertical one: facing UpRight with
        /// the block at (4, 2) tries (5, 2), then (4, 3) if that is refused. Straight directions
        /// get no second try, and Up or any unlisted facing pushes upward.
        /// </summary>
        private bool TryPush(ActionEntity existingActionBlock)
        {
            if (existingActionBlock == null || existingActionBlock.Data == null) {
                return false;
            }

            // Played before the target is checked, so a refused push still makes the sound.
            SoundManager.PlayOneShot(_pushSfx);

            Direction currentFacingDirection = _carrier.CurrentFacingDirection;
            bool diagonal = false;
            Vector3 existingBlockLocation = existingActionBlock.transform.localPosition;
            Vector3 movingBlockLocation;
            switch (currentFacingDirection) {
                case Direction.UpLeft:
                case Direction.DownLeft:
                    diagonal = true;
                    movingBlockLocation = existingBlockLocation + new Vector3(-1, 0f, 0f);
                    break;
                case Direction.Left:
                    movingBlockLocation = existingBlockLocation + new Vector3(-1, 0f, 0f);
                    break;
                case Direction.UpRight:
                case Direction.DownRight:
                    diagonal = true;
                    movingBlockLocation = existingBlockLocation + new Vector3(1, 0f, 0f);
                    break;
                case Direction.Right:
                    movingBlockLocation = existingBlockLocation + new Vector3(1, 0f, 0f);
                    break;
                case Direction.Down:
                    movingBlockLocation = existingBlockLocation + new Vector3(0, -1f, 0f);
                    break;
                case Direction.Up:
                default:
                    movingBlockLocation = existingBlockLocation + new Vector3(0, 1f, 0f);
                    break;
            }
            // Flooring maps a target such as (4.6, 2.0) to cell (4, 2); only this cell is used for
            // the occupancy check.
            IntPoint2D intendedLocation = new IntPoint2D(Mathf.FloorToInt(movingBlockLocation.x), Mathf.FloorToInt(movingBlockLocation.y));

            bool blockedByProjectedBlock = !GameState.Instance.CanPushBlockMoveTo(intendedLocation) ;
            if (blockedByProjectedBlock) {
                if (diagonal) {
                    Debug.Log("Retrying diagonal");
                    switch (currentFacingDirection) {
                        case Direction.UpRight:
                        case Direction.UpLeft:
                            movingBlockLocation = existingBlockLocation + new Vector3(0, 1f, 0f);
                            break;
                        case Direction.DownRight:
                        case Direction.DownLeft:
                            movingBlockLocation = existingBlockLocation + new Vector3(0, -1f, 0f);
                            break;
                    }
                    intendedLocation = new IntPoint2D(Mathf.FloorToInt(movingBlockLocation.x), Mathf.FloorToInt(movingBlockLocation.y));
                    blockedByProjectedBlock = !GameState.Instance.CanPushBlockMoveTo(intendedLocation);
                    if (blockedByProjectedBlock) {
                        return false;
                    }
                } else {
                    return false;
                }
            }
            

            // The copy starts at the original's world position under the same parent, so its local
            // frame matches the one movingBlockLocation was computed in.
            GameObject go = Instantiate(
                _actionBlockPrefab,
                existingActionBlock.transform.position,
                Quaternion.identity,
                existingActionBlock.transform.parent
            );
            // Instantiate adds a "(Clone)" suffix to the name; resetting it keeps the name equal
            // to the prefab's, which the Find check in ManagedFixedUpdate relies on for carried
            // copies.
            go.name = _actionBlockPrefab.name; 
            if (go.TryGetComponent(out DynamicActionEntity actionBlock)) {
                // Push receives the unfloored local target, not the floored cell.
                actionBlock.Push(existingActionBlock.Data, movingBlockLocation);
                return true;
            }
            // A prefab without DynamicActionEntity logs here and returns false, so the original is
            // not unloaded.
            Debug.LogError(go.name + " was not initialized", gameObject);
            return false;
        }

        /// <summary>
        /// Spawns the carried copy above the carrier and parents it to the carrier so it moves
        /// along. _carrier must be a CharacterEntity for the cast. Height is 0.5 × (size value +
        /// 1), so a size value of 0 gives 0.5 and 2 gives 1.5. The sound and _tracker.isCarrying
        /// are set before the copy is created.
        /// </summary>
        public bool TryCarry(Block blockData)
        {
            SoundManager.PlayOneShot(_pickupSfx);
            
            _tracker.isCarrying = true;
            float baseOffset = 0.5f;
            float size = (byte)((_carrier as CharacterEntity).Config.size) + 1;
            float heightOffset = baseOffset * size;
            GameObject go = Instantiate(
                _actionBlockPrefab,
                _carrier.transform.position + new Vector3(0f, heightOffset, 0f),
                Quaternion.identity,
                _carrier.transform
            );
            go.name = _actionBlockPrefab.name;
            if (go.TryGetComponent(out CarryBlock carryBlock)) {
                carryBlock.Initialize(_carrier, _tracker, blockData);
                // GameState records the carried block only after CarryBlock has been initialized.
                GameState.Instance.SetCarryBlock(blockData);
                return true;
            }
            Debug.LogError(go.name + " was not initialized", gameObject);
            return false;
        }
    }
}
