/*
 * Radio button drawn only by swapping sprites. The selected and deselected states each have a
 * normal and a pressed sprite; while the pointer is held, the pressed one is shown and the graphic
 * is moved by the press distance. Disabled buttons ignore select, deselect and pointer events.
 */
namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using PelvaNix.Utilities.Variables;
	using PelvaNix.Utilities.UI;

	public sealed class PixelRadioButton : RadioButton, IPointerDownHandler, IPointerUpHandler {
		[SerializeField] private Image _buttonGraphic = null;
		[SerializeField] private Sprite _selectedSprite = null;
		[SerializeField] private Sprite _selectedSpritePressed = null;
		[SerializeField] private Sprite _deselectedSprite = null;
		[SerializeField] private Sprite _deselectedSpritePressed = null;

		[SerializeField] private FloatReference _pressTranslationDistance;

		private bool _isDisabled;
		private bool _isSelected;

		public override void Initialize () {
			/* 
			* Intentionally left blank as there are no graphics changing based on this. 
			* Button color and shadows are based on the Sprites we're already switching between.
			*/
		}

		protected override void HandleSelect () {
			if ( !_isDisabled ) {
				_isSelected = true;
				_buttonGraphic.sprite = _selectedSprite;
			}
		}

		protected override void HandleDeselect () {
			if ( !_isDisabled ) {
				_isSelected = false;
				_buttonGraphic.sprite = _deselectedSprite;
			}
		}

		public void OnPointerDown (PointerEventData eventData) {
			if ( !_isDisabled ) {
				_buttonGraphic.sprite = _isSelected ? _selectedSpritePressed : _deselectedSpritePressed;
				// Sets the position absolutely to (0, distance), so the graphic's resting anchored
				// position is taken to be (0, 0), which OnPointerUp restores.
				_buttonGraphic.rectTransform.anchoredPosition = new Vector2(0f, _pressTranslationDistance);
			}
		}

		public void OnPointerUp (PointerEventData eventData) {
			if ( !_isDisabled ) {
				_buttonGraphic.sprite = _isSelected ? _selectedSprite : _deselectedSprite;
				_buttonGraphic.rectTransform.anchoredPosition = new Vector2(0f, 0f);
			}
		}

		public override void EnableRadioButton () {
			_isDisabled = false;

			if ( _isSelected ) {
				HandleSelect();
			}
		}

		public override void DisableRadioButton () {
			HandleDeselect();
			// Deselect is applied before the flag is set, since HandleDeselect is ignored once
			// disabled; this also clears _isSelected.
			_isDisabled = true;
		}
	}
}
