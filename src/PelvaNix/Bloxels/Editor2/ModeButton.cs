/*
 * A button that stands for one editor mode. When its UIInteractable is clicked, it reports that
 * mode to the IModeListener given to Initialize. It does not restyle itself on click: SetActive
 * and SetInActive swap its sprites, colors, outline and animator. Whoever picks the mode calls
 * those, one button at a time. Initialize must run before the first click, because
 * HandlePointerClick calls the listener without checking for null.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.Editor2 {
    /// <summary>
    /// The attribute makes Unity add a UIInteractable to the object, but _interactable still has to
    /// be assigned in the inspector.
    /// </summary>
    [RequireComponent(typeof(UIInteractable))]
    public class ModeButton : MonoBehaviour {
        [Header("Button")]
        [SerializeField]private UIInteractable _interactable;
        [SerializeField] private Image _buttonImage;
        [SerializeField] private Color _buttonColorized = Color.white;

        [Space]
        [Header("Icon")]
        [SerializeField] private Image _icon;
        /// <summary>
        /// The icon uses this light gray whenever the button is not the selected mode.
        /// </summary>
        [SerializeField] private Color32 _iconColorInactive = new Color32(192, 192, 192, 255);
        [SerializeField] private Color _iconColorActive = Color.white;

        [Space]
        [Header("Outline")]
        [SerializeField] private Image _outline;

        [Space]
        [Header("Sprites")]
        [SerializeField] private Sprite _generalButtonSpriteInActive;
        [SerializeField] private Sprite _generalButtonSpritePressed;
        [SerializeField] private Sprite _colorizedButtonSpriteInActive;
        [SerializeField] private Sprite _colorizedButtonSpritePressed;

        [SerializeField] private ButtonPressSwap _pressSwap;
        [SerializeField] private Animator _animator;
        [SerializeField] private Shadow _shadow;

        [Space]
        [Header("Data")]
        [SerializeField] private EditorState.Mode _mode;

        /// <summary>
        /// Stays null until one of the Initialize overloads sets it.
        /// </summary>
        private IModeListener _controller = null;


        public Image Outline { get { return _outline; } }
        public Shadow Shadow { get { return _shadow; } }
        public EditorState.Mode Mode { get { return _mode; } }


        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means a hidden button gets no clicks,
        /// and re-enabling never adds the handler twice.
        /// </summary>
        private void OnEnable() {
            _interactable.OnClick += HandlePointerClick;
        }

        private void OnDisable() {
            _interactable.OnClick -= HandlePointerClick;
        }

        public void Initialize(IModeListener listener) {
            _controller = listener;
        }

        /// <summary>
        /// This overload also replaces the serialized mode, so one prefab can serve as the button
        /// for any mode.
        /// </summary>
        public void Initialize(IModeListener listener, EditorState.Mode mode) {
            _controller = listener;
            _mode = mode;
        }

        public void SetColorAndIcon(Color color, Sprite sprite) {
            _buttonImage.color = color;
            _icon.sprite = sprite;
        }

        /// <summary>
        /// The press-swap gets the colorized pair too, so pressing a selected button keeps its
        /// colorized look instead of falling back to the general sprites.
        /// </summary>
        public void SetActive() {
            _buttonImage.sprite = _colorizedButtonSpriteInActive;
            _buttonImage.color = _buttonColorized;
            _pressSwap.SetSprites(_colorizedButtonSpriteInActive, _colorizedButtonSpritePressed);
            _outline.gameObject.SetActive(true);
            _icon.color = _iconColorActive;
            _animator.enabled = true;
        }

        public void SetInActive() {
            _buttonImage.sprite = _generalButtonSpriteInActive;
            // The tint goes back to white so the general sprite shows with its own colors.
            _buttonImage.color = Color.white;
            _pressSwap.SetSprites(_generalButtonSpriteInActive, _generalButtonSpritePressed);
            _outline.gameObject.SetActive(false);
            _icon.color = _iconColorInactive;
            _animator.enabled = false;
        }

        public void HandlePointerClick() {
            // Only reports the mode; the listener decides which buttons get SetActive or
            // SetInActive.
            _controller.OnModeChange(Mode);
        }
    }
}
