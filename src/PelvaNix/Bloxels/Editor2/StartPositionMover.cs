/*
 * Drags the start position in whole grid cells and shows a drop indicator at the hovered cell
 * while the drag lasts. During a drag the inner arrows are hidden and the outer arrows shown, and
 * on release the tracked transform snaps to the final cell and the arrow visibility is restored.
 * It can also reparent the tracked transform to the camera and later restore its saved parent;
 * those two calls must be paired in that order.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class StartPositionMover : BoundingBoxMover
    {
        [SerializeField] Transform _dropIndicator = default;
        [SerializeField] GameObject _innerArrowContainer = default;
        [SerializeField] PositionMoverDeadZone _outerArrowContainer = default;

        Transform _trackedParent;

        public override void Initialize(ICameraTransformProvider cameraProvider)
        {
            base.Initialize(cameraProvider);

            // Uses the bounding box size set by the base Initialize, so this must come after it.
            _outerArrowContainer.Initialize(boundingBoxWidth, boundingBoxHeight);
        }

        public void HandleHold(Vector3 localPosition, IntPoint2D location)
        {
            HandleHold(localPosition);

            _dropIndicator.localPosition = location.ToLocalPosition(0.5f, 0.5f, _dropIndicator.localPosition.z);
        }

        public void HandlePointerDown(
           Vector3 localPosition, IntPoint2D location
        ) {
            HandlePointerDown(localPosition);

            _dropIndicator.localPosition = location.ToLocalPosition(0.5f, 0.5f, _dropIndicator.localPosition.z);            
            _dropIndicator.gameObject.SetActive(true);
            _innerArrowContainer.SetActive(false);

            _outerArrowContainer.gameObject.SetActive(true);
        }

        public void HandlePointerUp(Vector3 localPosition, IntPoint2D location)
        {
            HandlePointerUp(localPosition);

            // Snaps the tracked transform to the released cell after the base release handling.
            trackedTransform.localPosition = location.ToLocalPosition(0.5f, 0.5f, trackedTransform.localPosition.z);

            _dropIndicator.gameObject.SetActive(false);
            _innerArrowContainer.SetActive(true);

            _outerArrowContainer.gameObject.SetActive(false);
        }

        public void ReparentTrackedTransformToCamera()
        {
            // Calling this twice without a restore in between would save the camera as the parent
            // to restore.
            _trackedParent = trackedTransform.parent;
            // World position is kept, so the transform stays put on screen and then follows the
            // camera.
            trackedTransform.SetParent(cameraProvider.CameraTransform, true);
        }

        public void RestoreTrackedParent()
        {
            trackedTransform.SetParent(_trackedParent, true);
        }        
    }
}
