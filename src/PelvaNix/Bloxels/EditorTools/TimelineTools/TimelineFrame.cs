/*
 * One thumbnail in the timeline. It draws a frame's sprite, shows a two-digit frame number with an
 * active or inactive look, and reports clicks on itself and on its left and right plus buttons to
 * the timeline listener. Sprites come from a shared SpriteProvider: UpdateDisplay hands the old
 * sprite back before taking a new one, and DeSpawn hands back the current one. Initialize must run
 * before any other use. It picks the art or character colors and add-button sprites, records the
 * layout size, and numbers the frame from its sibling index.
 */
using PelvaNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools.TimelineTools {
    
    public class TimelineFrame : MonoBehaviour {

        [Space, Header("General")]
        [SerializeField]
        private UIInteractable _interactable;

        [SerializeField]
        private LayoutElement _layout;

        [Space, Header("Plus Buttons")]
        [SerializeField]
        private GameObject _interactiveObjectGroup;

        [SerializeField] 
        private UIInteractable _leftPlusButton;
        
        [SerializeField] 
        private UIInteractable _rightPlusButton;
        
        [Space, Header("Renderer")]
        [SerializeField] 
        private Image _renderer;

        [Space, Header("Border")]
        
        [SerializeField]
        private Image _border;
        
        [SerializeField] 
        private Image _frameOutline;


        [Space, Header("Number Box")]
        [SerializeField]
        private Image _numberBox;

        [SerializeField]
        private GameObject _numberBoxBorder;

        /// <summary>
        /// These colors are filled by SetUpForArtUI or SetUpForCharacterUI during Initialize. The
        /// active box color stays white in both modes.
        /// </summary>
        private Color _activeNumberColor;
        private Color _activeNumberBoxColor = Color.white;
        private Color _inactiveNumberBoxColor;
        private Color _inactiveNumberBoxBorderColor;

        [SerializeField] 
        private TextMeshProUGUI _numberText;


        private RectTransform _selfRect;

        public Sprite FrameSprite => _renderer.sprite;

        private SpriteProvider _spriteProvider;

        private ITimelineListener _controller;


        /// <summary>
        /// The preferred size recorded at Initialize; DeActivate restores the width from it.
        /// </summary>
        private Vector2 _initialSize;
        

        [Space, Header("Mode Specific UI")]
        [SerializeField] 
        private Image _leftAddButtonImage;
        
        [SerializeField] 
        private Image _rightAddButtonImage;

        [SerializeField] 
        private Sprite _addButtonSpriteForArt;

        [SerializeField] 
        private Sprite _addButtonSpriteForCharacter;


        private void OnEnable() {
            _interactable.OnClick += HandlePointerClick;
            _leftPlusButton.OnClick += HandleAddLeft;
            _rightPlusButton.OnClick += HandleAddRight;
        }

        private void OnDisable() {
            _interactable.OnClick -= HandlePointerClick;
            _leftPlusButton.OnClick -= HandleAddLeft;
            _rightPlusButton.OnClick -= HandleAddRight;
        }

        public void Initialize(ITimelineListener listener, SpriteProvider spriteProvider, bool isForArt) {
            _controller = listener;
            _spriteProvider = spriteProvider;

            // Cached so HandlePointerClick can report the view's position.
            _selfRect = transform as RectTransform;

            _initialSize = new Vector2(_layout.preferredWidth, _layout.preferredHeight);
            // Numbers the view from its current position. If AddView later moves it, AddView
            // renumbers every view.
            SetNumber(transform.GetSiblingIndex());

            if (isForArt) {
                SetUpForArtUI();
            }
            else {
                SetUpForCharacterUI();
            }
        }
        
        public void SetNumber(int number) {
            // Shows the index one-based and padded to two digits: 0 shows "01", 8 shows "09" and 9
            // shows "10". From 99 on, the number has three digits and is not padded.
            string numberString = number + 1 < 10 ? $"0{number + 1}" : $"{number + 1}";
            _numberText.SetText(numberString);
        }

        public void SetActive(bool shouldActivate) {
            if (shouldActivate) {
                Activate();
            }
            else {
                DeActivate();
            }
        }

        /// <summary>
        /// The active look uses a white number box with the mode's color for the text, shows the
        /// box border and the outline, draws the sprite at full opacity and shows the plus buttons.
        /// </summary>
        public void Activate() {
            _numberBox.color = _activeNumberBoxColor;
            _numberText.color = _activeNumberColor;
            _numberBoxBorder.SetActive(true);

            _frameOutline.gameObject.SetActive(true);

            _renderer.SetAlpha(1f);
            
            _interactiveObjectGroup.SetActive(true);
        }

        /// <summary>
        /// Reverses each part of the active look and also resets the preferred width to the size
        /// recorded at Initialize.
        /// </summary>
        public void DeActivate() {
            _numberBox.color = _inactiveNumberBoxColor;
            _numberText.color = Color.white;
            _numberBoxBorder.SetActive(false);

            _frameOutline.gameObject.SetActive(false);

            _renderer.SetAlpha(0.5f);

            _interactiveObjectGroup.SetActive(false);

            _layout.preferredWidth = _initialSize.x;
        }

        public void DeSpawn() {
            // Deactivating first returns the view to the inactive look before its sprite is handed
            // back.
            DeActivate();
            _spriteProvider.DespawnFrame(_renderer);
        }

        public void UpdateDisplay(byte[] bytes) {
            // The previous sprite is handed back before a replacement is spawned. On the first
            // update there is no sprite, so nothing is handed back.
            if (_renderer.sprite != null) {
                _spriteProvider.DespawnFrame(_renderer);               
            }
            
             _renderer.sprite = _spriteProvider.SpawnFrame(bytes);
        }


        private void HandlePointerClick() {
            // Reads the position at click time, so the reported index follows any reordering of
            // the views.
            _controller.OnFramePressed(_selfRect.GetSiblingIndex());
        }

        /// <summary>
        /// The insert calls carry no index.
        /// </summary>
        private void HandleAddLeft() {
            _controller.OnInsertFrameLeft();
        }

        private void HandleAddRight() {
            _controller.OnInsertFrameRight();
        }

        /// <summary>
        /// Differs from SetUpForCharacterUI only in the color and the add-button sprite it picks.
        /// </summary>
        private void SetUpForArtUI() {
            _activeNumberColor = UIColorBank.orangeLight;
            _inactiveNumberBoxColor = UIColorBank.orangeLight;
            _inactiveNumberBoxBorderColor = UIColorBank.orangeLight;

            _leftAddButtonImage.sprite = _addButtonSpriteForArt;
            _rightAddButtonImage.sprite = _addButtonSpriteForArt;

            _border.color = UIColorBank.orangeLight;
        }

        private void SetUpForCharacterUI() {
            _activeNumberColor = UIColorBank.blueMedium;
            _inactiveNumberBoxColor = UIColorBank.blueMedium;
            _inactiveNumberBoxBorderColor = UIColorBank.blueMedium;

            _leftAddButtonImage.sprite = _addButtonSpriteForCharacter;
            _rightAddButtonImage.sprite = _addButtonSpriteForCharacter;

            _border.color = UIColorBank.blueMedium;
        }
    }
}
