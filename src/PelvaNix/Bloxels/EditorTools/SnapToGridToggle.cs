/*
 * A two-sided switch for grid snapping. Clicking the left area slides the notch to the snapped
 * spot and reports true; clicking the right area slides it to the unsnapped spot and reports
 * false. Initialize works out both spots from the slide's rect and the notch width, then starts
 * the notch on the unsnapped side without telling the controller.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
	public sealed class SnapToGridToggle : MonoBehaviour {
		[SerializeField] private UIInteractable _leftHitArea = null;
		[SerializeField] private UIInteractable _rightHitArea = null;
		[SerializeField] private RectTransform _slide = null;
		[SerializeField] private RectTransform _notch = null;

        private float _snappedPositionX = 0f;
        private float _unsnappedPositionX = 0f;

        private ISnapToGridToggleListener _controller = null;


        public void Initialize(ISnapToGridToggleListener controller) {
            _controller = controller;
            // rect.x is the slide's left edge relative to its pivot. For a centered slide 200 wide
            // with a 40-wide notch, rect.x is -100, so snapped is -60 (left) and unsnapped is 60
            // (right).
            _snappedPositionX = (_slide.rect.x + _notch.rect.width);
            _unsnappedPositionX = -_slide.rect.x - _notch.rect.width;
            // Only the visual is set, so the controller's starting value has to match the
            // unsnapped state.
            _notch.anchoredPosition = new Vector3(_unsnappedPositionX, 0);
        }

        /// <summary>
        /// Both hit areas are hooked only while enabled, paired with the removals in OnDisable.
        /// </summary>
        private void OnEnable() {
            _leftHitArea.OnClick += OnClickedSnap;
            _rightHitArea.OnClick += OnClickedUnsnap;
        }

        private void OnDisable() {
            _leftHitArea.OnClick -= OnClickedSnap;
            _rightHitArea.OnClick -= OnClickedUnsnap;
        }

        private void OnClickedSnap() {
            _notch.anchoredPosition = new Vector3(_snappedPositionX, 0);
            _controller.SetIsGridSnapped(true);
        }

        private void OnClickedUnsnap() {
            _notch.anchoredPosition = new Vector3(_unsnappedPositionX, 0);
            _controller.SetIsGridSnapped(false);
        }
	}
}
