/*
 * One zoom-level button. It sends its clicks to the ZoomToggle given to Initialize and is redrawn
 * through SetButton. IsZoomedIn tells the toggle which zoom this button stands for.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools {
	public sealed class ZoomLevel : MonoBehaviour {
		[SerializeField] private Image _button = null;
		[SerializeField] private Image _icon = null;
		[SerializeField] private UIInteractable _interactable = null;
		[SerializeField] private bool _isZoomIn = false;

        private ZoomToggle _listener = null;


        public bool IsZoomedIn { get { return _isZoomIn; } }


        public void Initialize(ZoomToggle listener) {
            _listener = listener;
        }

        /// <summary>
        /// true moves the icon 4 units below center, so the button looks pressed; false moves it 4
        /// units above.
        /// </summary>
        public void SetButton(bool adjustIconDown, Sprite buttonTexture, Color32 iconColor) {
            _button.sprite = buttonTexture;
            _icon.color = iconColor;
            if (adjustIconDown) {
                _icon.rectTransform.anchoredPosition = new Vector2(0, -4);
            }
            else {
                _icon.rectTransform.anchoredPosition = new Vector2(0, 4);
            }
        }

        /// <summary>
        /// The click handler is attached only while enabled, paired with its removal in OnDisable.
        /// </summary>
        private void OnEnable() {
            _interactable.OnClick += OnClicked;
        }

        private void OnDisable() {
            _interactable.OnClick -= OnClicked;
        }

        private void OnClicked() {
            // Initialize must have run, or _listener is null.
            _listener.OnClickedZoomLevel(this);
        }
	}
}
