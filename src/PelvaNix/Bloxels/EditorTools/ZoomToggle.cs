/*
 * Groups the ZoomLevel buttons. Initialize links each back to this toggle and draws the first one
 * as selected without telling the controller. Unlike the paint-mode toggle, a click both reports
 * the zoom to the controller and redraws the buttons itself.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
	public sealed class ZoomToggle : MonoBehaviour {
		[SerializeField] private Color32 _upIconColor = Color.white;
		[SerializeField] private Color32 _downButtonColor = Color.white;
		[SerializeField] private Sprite _upButtonTexture = null;
        [SerializeField] private Sprite _downButtonTexture = null;
        [SerializeField] private ZoomLevel[] _zoomOptions = null;

        private IZoomToggleListener _controller = null;


        public void Initialize(IZoomToggleListener controller) {
            _controller = controller;
            foreach (var option in _zoomOptions) {
                option.Initialize(this);
            }
            if (_zoomOptions != null && _zoomOptions.Length > 0) {
                // Only the visuals are set here, so the controller's starting zoom has to match
                // _zoomOptions[0].
                SelectZoomLevel(_zoomOptions[0]);
            }
        }

        public void OnClickedZoomLevel(ZoomLevel selectedZoom) {
            // The controller is told first, then the clicked button is drawn pressed.
            _controller.SetIsZoomedIn(selectedZoom.IsZoomedIn);
            SelectZoomLevel(selectedZoom);
        }

        private void SelectZoomLevel(ZoomLevel selectedZoom) {
            foreach (var option in _zoomOptions) {
                // Compared by reference, so exactly the clicked button is drawn down and all
                // others up.
                if (option == selectedZoom) {
                    option.SetButton(true, _downButtonTexture, _downButtonColor);
                }
                else {
                    option.SetButton(false, _upButtonTexture, _upIconColor);
                }
            }
        }

    }
}
