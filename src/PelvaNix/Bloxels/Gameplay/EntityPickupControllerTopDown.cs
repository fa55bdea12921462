/*
 * Pushes the tracker's closest action entity one cell in the carrier's facing direction when the
 * alternate input is pressed, checked each managed fixed step while the component is enabled. A
 * copy of the push prefab is spawned on the original, loaded at the target cell at once, and slid
 * there with a 0.3-second tween; the original is then unloaded. The stored tween gates
 * ManagedFixedUpdate so pushes do not overlap.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class EntityPickupControllerTopDown : MonoBehaviour, IFixedUpdate
    {
        [SerializeField] private ActionEntity _pushBlockPrefab;
        [SerializeField] private HashSetIFixedUpdate _fixedUpdateGroup;

        [SerializeField] private DynamicEntity _carrier;
        [SerializeField] private ActionEntityTracker _tracker;

        [SerializeField] private AudioClip _pickupSfx;

        /// <summary>
        /// Last push's tween, kept only so ManagedFixedUpdate can tell whether it is still playing.
        /// </summary>
        private Tween _pushTween;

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
                // A child named like the push prefab, or a push still tweening, blocks another push until it is gone.
                if (_carrier.transform.Find(_pushBlockPrefab.name) == null && (_pushTween == null || !_pushTween.IsActive())) {
                    _carrier.alternateInput.pressedThisFrame = false;
                    Push(_tracker.ClosestEntity);
                }
            }
        }

        /// <summary>
        /// Only Left, Right, Up and Down move the block; any other facing, diagonals included,
        /// gives a zero offset, so the copy is loaded at the original's own cell.
        /// </summary>
        private void Push(ActionEntity existingActionBlock)
        {
            if (existingActionBlock == null || existingActionBlock.Data == null) {
                return;
            }

            SoundManager.PlayOneShot(_pickupSfx);

            Direction currentFacingDirection = _carrier.CurrentFacingDirection;
            ActionEntity movingBlock = Instantiate(
                _pushBlockPrefab,
                existingActionBlock.transform.position,
                Quaternion.identity,
                existingActionBlock.transform.parent
            );
            movingBlock.name = _pushBlockPrefab.name;
            // Example: facing Left from local (3, 5) gives a target of (2, 5).
            Vector3 movingBlockLocation = existingActionBlock.transform.localPosition
                                        + new Vector3(
                                              currentFacingDirection == Direction.Left ? -1 :
                                              currentFacingDirection == Direction.Right ? 1 : 0,
                                              currentFacingDirection == Direction.Down ? -1 :
                                              currentFacingDirection == Direction.Up ? 1 : 0,
                                              0f
                                          );
            IntPoint2D adjustedPoint = new IntPoint2D(Mathf.FloorToInt(movingBlockLocation.x), Mathf.FloorToInt(movingBlockLocation.y));
            // The copy is loaded at the floored destination immediately, while its transform still
            // sits on the old spot until the tween finishes.
            movingBlock.Load(adjustedPoint);
            _pushTween = movingBlock.transform.DOLocalMove(movingBlockLocation, 0.3f).SetEase(Ease.InOutExpo);
            // Unloaded last, after the copy exists, so the copy takes the original's place.
            existingActionBlock.Unload(true);
        }
    }
}
