/*
 * The share button in the footer: it forwards clicks to the listener given in Init, switches
 * between a white-and-green ready style and a red not-ready style, can replace its label with
 * update text, and blocks or allows clicks by toggling the background image's raycast target.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class ShareButton : MonoBehaviour
    {
        private IShareButtonListener _controller;
        [SerializeField]
        private UIInteractable _uiInteractable;
        [SerializeField]
        private Image _backgroundFill;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _label;
        [SerializeField]
        private Shadow _buttonShadow;
        /// <summary>
        /// Shadow colors for the red and white button styles, given as RGBA floats in the 0–1
        /// range.
        /// </summary>
        private Color _redShadowColor = new Color(0.6039216f, 0, 0.14901961f, 1);
        private Color _whiteShadowColor = new Color(0.4862745f, 0.5607843f, 0.6196079f, 1);
        private const string ALREADY_PUBLISHED_TEXT = "Update";

        public void Init(IShareButtonListener controller)
        {
            _controller = controller;
        }

        private void OnEnable()
        {
            _uiInteractable.OnClick += HandleClick;
        }

        private void OnDisable()
        {
            _uiInteractable.OnClick -= HandleClick;
        }

        private void HandleClick()
        {
            // Init must have run before the first click, since _controller is only assigned there.
            _controller.HandleSharePressed();
        }

        public void MarkAsReadyToShare()
        {
            _backgroundFill.color = UIColorBank.whiteLight;
            _icon.color = UIColorBank.playShareGreenDark;
            _label.color = UIColorBank.playShareGreenDark;
            _buttonShadow.effectColor = _whiteShadowColor;
        }

        public void MarkAsNotReadyToShare()
        {
            _backgroundFill.color = UIColorBank.playShareRedDark;
            _icon.color = UIColorBank.playShareRedMedium;
            _label.color = UIColorBank.playShareRedMedium;
            _buttonShadow.effectColor = _redShadowColor;
        }

        public void ShowAlreadyPublishedText()
        {
            // The label change is permanent; nothing in this class puts the original text back.
            _label.text = ALREADY_PUBLISHED_TEXT;
        }

        public void Disable()
        {
            // Clicks are blocked by making the background fill ignore raycasts, and the component
            // stays enabled.
            _backgroundFill.raycastTarget = false;
        }

        public void Enable()
        {
            _backgroundFill.raycastTarget = true;
        }
    }
}
