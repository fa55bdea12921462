/*
 * Radio button drawn as a backing sprite with an icon on top. Selecting swaps both to their
 * selected sprites and moves the icon by a set distance; deselecting swaps them back and restores
 * the icon's position. If the editor state has game settings of the top-down engine type and an
 * alternate icon is assigned, that icon replaces the normal one. Selection fires on pointer down
 * rather than on click. Initialize must run before the first select, because it records the icon's
 * resting position.
 */
namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	using PelvaNix.Utilities.Variables;
	using PelvaNix.Utilities.UI;

	using PelvaNix.Bloxels.Editor2;

	public sealed class CharacterLabRadioButton : RadioButton, IPointerDownHandler {

		/*
		*	Use in Inspector to assign offset for the icon transition when pressed
		*
		*/
		[SerializeField] private FloatReference _iconTranslationDistance = new FloatReference(-7.2f);

		/*
		* The "Button" as in the Sprite for it, and the icon sitting on top of the Button
		*
		*/
		[SerializeField] private Image _buttonGraphic = null;
		[SerializeField] private Image _iconGraphic = null;

		// Backing Sprites
		[Header("Backing Sprites")]
		[SerializeField] private Sprite _selectedSprite = null;
		[SerializeField] private Sprite _deselectedSprite = null;

		// Icon Sprites
		[Header("Icon Sprites")]
		[SerializeField] private Sprite _selectedIcon = null;
		[SerializeField] private Sprite _deselectedIcon = null;

        // Top Down Sprites
        [Space] [Header("Top Down Alternates")]
        [Tooltip("These are optional")]
        [SerializeField] private Sprite _topDownActiveIcon = null;
        [SerializeField] private Sprite _topDownInActiveIcon = null;

        private bool _isDisabled;
		private bool _isSelected;

		// Saving both original offset and translation offset to swap between
		private Vector2 _originalOffset;
		private Vector2 _translatedOffset;

        /// <summary>
        /// SetController, select and deselect all read this state's gameSettings to choose between
        /// the normal and top-down icons.
        /// </summary>
        private GameEditorController.State _state = default;

		public override void Initialize () {
			/*
			*	Setting our flag and offsets
			*
			*/
			_isDisabled = false;

			_originalOffset = _iconGraphic.rectTransform.anchoredPosition;
			// The pressed offset keeps x and changes only y, and is computed once here.
			_translatedOffset = new Vector2(_originalOffset.x, _originalOffset.y + _iconTranslationDistance);
		}

        public void SetController(GameEditorController.State state)
        {
            _state = state;

            // The current backing sprite tells whether the button is shown as selected, so only
            // the icon is refreshed; the backing and the icon's position are left as they are.
            if (_buttonGraphic.sprite == _selectedSprite)
            {
                if (_state.gameSettings != null)
                {
                    // The top-down alternate is used only when it is assigned and the engine type
                    // is TopDown; otherwise the normal selected icon is used.
                    if (_topDownActiveIcon != null)
                        _iconGraphic.sprite = _state.gameSettings.EngineType == DataStructures.GameSettings.Type.TopDown ? _topDownActiveIcon : _selectedIcon;
                    else
                        _iconGraphic.sprite = _selectedIcon;
                }

                else
                {
                    _iconGraphic.sprite = _selectedIcon;
                }
            }

            else
            {
                if (_state.gameSettings != null)
                {
                    if (_topDownInActiveIcon != null)
                        _iconGraphic.sprite = _state.gameSettings.EngineType == DataStructures.GameSettings.Type.TopDown ? _topDownInActiveIcon : _deselectedIcon;
                    else
                        _iconGraphic.sprite = _deselectedIcon;
                }

                else
                {
                    _iconGraphic.sprite = _deselectedIcon;
                }
            }
        }

		protected override void HandleSelect () {
			if ( !_isDisabled ) {
				_isSelected = true;

				_buttonGraphic.sprite = _selectedSprite;

                if (_state.gameSettings != null)
                {
                    if (_topDownActiveIcon != null)
                        _iconGraphic.sprite = _state.gameSettings.EngineType == DataStructures.GameSettings.Type.TopDown ? _topDownActiveIcon : _selectedIcon;
                    else
                        _iconGraphic.sprite = _selectedIcon;
                }

                else
                {
                    _iconGraphic.sprite = _selectedIcon;
                }

                _iconGraphic.rectTransform.anchoredPosition = _translatedOffset;
			}
		}

		protected override void HandleDeselect () {
			if ( !_isDisabled ) {
				_isSelected = false;

				_buttonGraphic.sprite = _deselectedSprite;

                if (_state.gameSettings != null)
                {
                    if (_topDownInActiveIcon != null)
                        _iconGraphic.sprite = _state.gameSettings.EngineType == DataStructures.GameSettings.Type.TopDown ? _topDownInActiveIcon : _deselectedIcon;
                    else
                        _iconGraphic.sprite = _deselectedIcon;
                }

                else
                {
                    _iconGraphic.sprite = _deselectedIcon;
                }

                _iconGraphic.rectTransform.anchoredPosition = _originalOffset;
			}
		}

		public override void OnPointerClick (PointerEventData eventData) {
			// We don't want the onClick to do anything (selection/input updating). Instead we want it to invoke when the player has selected this button and then lifts their finger on the sprite.
		}

		public void OnPointerDown (PointerEventData eventData) {
			if ( !_isDisabled ) {
				// Runs the base class's click handling on press instead of on release.
				base.OnPointerClick(eventData);
			}
		}

		public override void DisableRadioButton () {
			_isDisabled = true;

			// Disabling sets the deselected sprites directly instead of calling HandleDeselect, so
			// _isSelected and the icon's offset are kept.
			_buttonGraphic.sprite = _deselectedSprite;
			_iconGraphic.sprite = _deselectedIcon;
		}

		public override void EnableRadioButton () {
			_isDisabled = false;

			if ( _isSelected ) {
				_buttonGraphic.sprite = _selectedSprite;
				// Re-enabling restores the normal selected icon directly, never the top-down
				// alternate.
				_iconGraphic.sprite = _selectedIcon;
			}
		}
	}
}
