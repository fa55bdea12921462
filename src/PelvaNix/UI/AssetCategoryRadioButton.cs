/*
 * Colors a category radio button: a fill graphic and a label each tween between an inactive and an
 * active color on select and deselect. The label colors are the fill colors swapped, so the text
 * always contrasts with its fill. A disabled flag forces the inactive colors and freezes selection
 * changes until the button is enabled again.
 */
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Tweening;

using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public class AssetCategoryRadioButton : RadioButton
    {
        [SerializeField] private Color _activeFillColor;
        [SerializeField] private Color _inactiveFillColor;

        private Color _activeTextColor;
        private Color _inactiveTextColor;

        [SerializeField] private Graphic _fillGrpahic;
        [SerializeField] private TMP_Text _text;

        [SerializeField] private FloatReference _transitionDuration;

        private BetterGraphicColorTween _graphicColorTween;
        private GraphicColorTween _textColorTween;

        private bool _isSelected;
        private bool _isDisabled;

        /// <summary>
        /// Must run before any select, deselect, disable or enable call, since they all use the
        /// tweens built here.
        /// </summary>
        public override void Initialize()
        {
            _activeTextColor = _inactiveFillColor;
            _inactiveTextColor = _activeFillColor;

            _textColorTween = new GraphicColorTween(_text, _inactiveTextColor, _activeTextColor, false);
            _graphicColorTween = new BetterGraphicColorTween(_fillGrpahic, _inactiveFillColor, _activeFillColor, false);
        }

        /// <summary>
        /// While disabled, both the colors and _isSelected stay unchanged, so a selection made
        /// during that time is lost.
        /// </summary>
        protected override void HandleSelect()
        {
            if (!_isDisabled)
            {
                _isSelected = true;
                ChangeColors(_activeTextColor, _activeFillColor);
            }
        }

        protected override void HandleDeselect()
        {
            if (!_isDisabled)
            {
                _isSelected = false;
                ChangeColors(_inactiveTextColor, _inactiveFillColor);
            }
        }

        /// <summary>
        /// Each tween starts from the current color, so a change that interrupts a running
        /// transition carries on from where it stopped.
        /// </summary>
        private void ChangeColors(Color textColor, Color fillColor)
        {
            _textColorTween.ChangeValues(_text.color, textColor, false);
            _textColorTween.Replay(_transitionDuration);

            _graphicColorTween.ChangeValues(_fillGrpahic.color, fillColor, false);
            _graphicColorTween.Replay(_transitionDuration);
        }

        public override void DisableRadioButton()
        {
            _isDisabled = true;
            ChangeColors(_inactiveTextColor, _inactiveFillColor);
        }

        public override void EnableRadioButton()
        {
            _isDisabled = false;

            // An unselected button already shows the inactive colors set by DisableRadioButton, so
            // nothing needs to change.
            if (_isSelected)
            {
                ChangeColors(_activeTextColor, _activeFillColor);
            }
        }
    }
}
