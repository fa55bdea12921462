/*
 * One button of the paint-mode choice (pencil or bucket). It sends its clicks to the
 * PaintOptionToggle given to Initialize, and that toggle redraws it through SetButton to show
 * whether it is selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PaintOption : MonoBehaviour {
        public enum Mode {
            Pencil,
            Bucket
        }

        [SerializeField] private Image _button = null;
        [SerializeField] private Image _icon = null;
        [SerializeField] private UIInteractable _interactable = null;
        [SerializeField] private Mode _paintMode;

        private PaintOptionToggle _listener = null;


        public Mode PaintMode { get { return _paintMode; } }


        public void Initialize(PaintOptionToggle listener) {
            _listener = listener;
        }

        /// <summary>
        /// true shifts the icon 4 units below center, so the button looks pressed; false shifts it
        /// 4 units above center.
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
        /// The handler is attached only while the component is enabled, so it is never added twice.
        /// </summary>
        private void OnEnable() {
            _interactable.OnClick += OnClicked;
        }

        private void OnDisable() {
            _interactable.OnClick -= OnClicked;
        }

        private void OnClicked() {
            // Passes itself so the toggle can read PaintMode; Initialize must have run or
            // _listener is null.
            _listener.OnClickedPaintMode(this);
        }
    }
}
