namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	using TMPro;

	using PelvaNix.Utilities.Variables;
	using PelvaNix.Utilities.UI;

	/// <summary>
	/// Radio button that swaps its sprite and text color and moves the label down while selected.
	/// </summary>
	public sealed class PixelArtRadioButtonWithText : RadioButton, IPointerDownHandler {

		/*
		*	Use in Inspector to assign offset for the icon transition when pressed
		*
		*/
		[SerializeField] private FloatReference _iconTranslationDistance = new FloatReference(-7.2f);

		/*
		* The "Button" as in the Sprite for it...
		*
		*/
		[SerializeField] private Image _buttonGraphic = null;

        [SerializeField] private TMP_Text _textComponent = null;
        // Backing Sprites
        [Header("Backing Sprites")]
		[SerializeField] private Sprite _selectedSprite = null;
		[SerializeField] private Sprite _deselectedSprite = null;

        //Parameters for Colors
        [Header("Text Colors")]
        [SerializeField] Color _selectedColor;
        [SerializeField] Color _deselectedColor;

        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } }
        private bool _isDisabled;

		private Vector2 _originalOffset;

        public override void Initialize() {
            // The label's starting position is the baseline; select moves it by the translation
            // distance and deselect puts it back.
            _originalOffset = _textComponent.rectTransform.anchoredPosition;
        }


		protected override void HandleSelect () {
			if ( !_isDisabled ) {
				_isSelected = true;

				_buttonGraphic.sprite = _selectedSprite;
                _textComponent.color = _selectedColor;
                // With the default -7.2, a label at y 10 moves to 2.8.
                _textComponent.rectTransform.anchoredPosition = new Vector2(_originalOffset.x, _originalOffset.y + _iconTranslationDistance);
			}
		}

		protected override void HandleDeselect () {
			if ( !_isDisabled ) {
				_isSelected = false;

				_buttonGraphic.sprite = _deselectedSprite;
                _textComponent.color = _deselectedColor;
                _textComponent.rectTransform.anchoredPosition = new Vector2(_originalOffset.x, _originalOffset.y);
			}
		}

		/// <summary>
		/// Empty on purpose, so a click does not select a second time after the pointer-down
		/// selection.
		/// </summary>
		public override void OnPointerClick (PointerEventData eventData) {
			/* 
			* We don't want the onClick to do anything (selection/input updating). Instead we want it to invoke 
			* when the player has selected this button and then lifts their finger on the sprite.
			*/
		}

		public void OnPointerDown (PointerEventData eventData) {
			if ( !_isDisabled ) {
				base.OnPointerClick(eventData);
			}
		}

		public override void EnableRadioButton () {
			_isDisabled = false;

			if ( _isSelected ) {
				HandleSelect();
			}
		}

		/// <summary>
		/// Deselects before the flag is set, because the guard would otherwise block the visual
		/// reset.
		/// </summary>
		public override void DisableRadioButton () {
            HandleDeselect();
			_isDisabled = true;
		}
	}
}
