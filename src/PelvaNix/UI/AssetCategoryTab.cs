/*
 * A radio-button tab that restyles itself when selected or deselected by swapping the tab sprite,
 * the text color and the font material between shadowed and unshadowed variants. The selected
 * state is remembered in _isSelected, and the disabled flag stops select and deselect from
 * restyling. Enabling again restores the active look only if the tab was selected before it was
 * disabled.
 */
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class AssetCategoryTab : RadioButton
    {
        [SerializeField]
        private Image _tabImage;
        [SerializeField]
        private Sprite _activeFillSprite;
        [SerializeField]
        private Sprite _inactiveFillSprite;
        [SerializeField]
        private Color _activeTextColor;
        [SerializeField]
        private Color _inactiveTextColor;
        [SerializeField]
        private TextMeshProUGUI _text;
        [SerializeField]
        private Material _pixelariNoShadow;
        [SerializeField]
        private Material _pixelariShadow;

        private bool _isSelected;
        /// <summary>
        /// While true, select and deselect return early, leaving _isSelected and the visuals
        /// unchanged.
        /// </summary>
        private bool _isDisabled;

        public override void Initialize()
        {
        }

        protected override void HandleSelect()
        {
            if (_isDisabled) return;

            _isSelected = true;
            ChangeColors(_activeTextColor, _activeFillSprite, true);
        }

        protected override void HandleDeselect()
        {
            if (_isDisabled) return;

            _isSelected = false;
            ChangeColors(_inactiveTextColor, _inactiveFillSprite, false);
        }

        /// <summary>
        /// shouldShowUnderlay picks the shadow font material when true and the no-shadow one
        /// otherwise.
        /// </summary>
        private void ChangeColors(Color textColor, Sprite fillSprite, bool shouldShowUnderlay)
        {
            _text.color = textColor;
            _tabImage.sprite = fillSprite;
            if (shouldShowUnderlay)
            {
                _text.fontSharedMaterial = _pixelariShadow;
            }
            else
            {
                _text.fontSharedMaterial = _pixelariNoShadow;
            }
        }

        public override void EnableRadioButton()
        {
            _isDisabled = false;
            // An unselected tab keeps the inactive look that DisableRadioButton applied.
            if (_isSelected)
            {
                ChangeColors(_activeTextColor, _activeFillSprite, true);
            }
        }

        public override void DisableRadioButton()
        {
            _isDisabled = true;
            ChangeColors(_inactiveTextColor, _inactiveFillSprite, false);
        }
    }
}
