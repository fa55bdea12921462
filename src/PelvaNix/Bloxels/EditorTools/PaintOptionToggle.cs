/*
 * Groups the PaintOption buttons. Initialize links each one back to this toggle and draws Pencil
 * as selected. A click only passes the chosen mode to the controller. The buttons change look only
 * when SetButtons or UnsetButtons is called, so the controller decides what is shown as selected.
 */
using UnityEngine;
using PelvaNix.Bloxels.Editor2;

namespace PelvaNix.Bloxels.EditorTools {
	public sealed class PaintOptionToggle : MonoBehaviour {
        [SerializeField] private Color32 _upIconColor = Color.white;
        [SerializeField] private Color32 _downButtonColor = Color.white;
		[SerializeField] private Sprite _upButtonTexture = null;
        [SerializeField] private Sprite _downButtonTexture = null;
        [SerializeField] private PaintOption[] _paintOptions = null;

        private IPaintOptionToggleListener _controller = null;
        

        public void Initialize(IPaintOptionToggleListener controller) {
            _controller = controller;
            foreach(var option in _paintOptions) {
                option.Initialize(this);
            }
            // Pencil is drawn as the default only when at least one option exists.
            if (_paintOptions != null && _paintOptions.Length > 0) {
                SetButtons(PaintOption.Mode.Pencil);
            }
        }

        public void OnClickedPaintMode(PaintOption selectedPaintOption) {
            // No redraw happens here; the selection shows only after SetButtons is called.
            _controller.SetPaintOption(selectedPaintOption.PaintMode);
        }

        /// <summary>
        /// Every option whose mode matches is drawn pressed with the down colors; if none match,
        /// all are drawn up.
        /// </summary>
        public void SetButtons(PaintOption.Mode selectedPaintMode) {
            foreach (var option in _paintOptions) {
                if (option.PaintMode == selectedPaintMode) {
                    option.SetButton(true, _downButtonTexture, _downButtonColor);
                }
                else {
                    option.SetButton(false, _upButtonTexture, _upIconColor);
                }
            }
        }

        /// <summary>
        /// Draws every option up, so none looks selected.
        /// </summary>
        public void UnsetButtons() {
            foreach (var option in _paintOptions) {
                option.SetButton(false, _upButtonTexture, _upIconColor);
            }
        }
	}
}
