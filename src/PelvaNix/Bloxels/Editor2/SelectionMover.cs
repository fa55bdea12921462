/*
 * Drags a selection in whole grid cells. On pointer down the selection container is reparented
 * under a drop indicator that snaps to the hovered cell, so every hold moves the selection by
 * whole cells as the indicator moves. On pointer up the tracked transform and indicator are
 * snapped to the final cell and the selection goes back to its original parent, keeping its world
 * position. HandlePointerUp depends on the state saved by HandlePointerDown, so the two must come
 * in that order.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SelectionMover : BoundingBoxMover
    {
        [SerializeField] Transform _dropIndicator = default;
        [SerializeField] PositionMoverDeadZone _outerArrowContainer = default;

        Transform _originalSelectionParent;
        Transform _selectionConatiner;

        public override void Initialize(ICameraTransformProvider cameraProvider)
        {
            base.Initialize(cameraProvider);

            // Sizes the outer arrows from the bounding box dimensions set by the base Initialize,
            // so that call must come first.
            _outerArrowContainer.Initialize(boundingBoxWidth, boundingBoxHeight);
        }

        public void HandlePointerDown(
            Vector3 localPosition, IntPoint2D location,
            Transform selectionContainer // which is what this is going to move
        ) {
            HandlePointerDown(localPosition);

            _originalSelectionParent = selectionContainer.parent;
            _selectionConatiner = selectionContainer;

            _dropIndicator.localPosition = location.ToLocalPosition(0.5f, 0.5f, _dropIndicator.localPosition.z);
            _dropIndicator.gameObject.SetActive(true);

            // Keeping world position means the selection does not jump when reparented; from here
            // it moves with the indicator.
            _selectionConatiner.SetParent(_dropIndicator, true);

            _outerArrowContainer.gameObject.SetActive(true);
        }

        public void HandleHold(Vector3 localPosition, IntPoint2D location)
        {
            HandleHold(localPosition);

            _dropIndicator.localPosition = location.ToLocalPosition(0.5f, 0.5f, _dropIndicator.localPosition.z);
        }

        public void HandlePointerUp(Vector3 localPosition, IntPoint2D location)
        {
            TODO.Log("Make sure _isPressed is set before doing anything");
            HandlePointerUp(localPosition);

            trackedTransform.localPosition = location.ToLocalPosition(0.5f, 0.5f, trackedTransform.localPosition.z);
            // The indicator is set to the final cell before the selection is unparented so the
            // selection is released at that cell.
            _dropIndicator.localPosition = location.ToLocalPosition(0.5f, 0.5f, _dropIndicator.localPosition.z);

            // Without a prior HandlePointerDown _selectionConatiner is null and this line throws.
            _selectionConatiner.SetParent(_originalSelectionParent, true);

            _dropIndicator.gameObject.SetActive(true);

            _outerArrowContainer.gameObject.SetActive(false);

            // Cleared so stale references are not reused by a later drag.
            _originalSelectionParent = null;
            _selectionConatiner = null;
        }
    } 
}
