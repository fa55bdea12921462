/*
 * Drives the editor's top header: it tints the header for the current editor mode and marks which
 * mode button is selected. Awake hides the mode buttons, and they stay hidden until one of the
 * initialize calls shows them. Initialize can be reached from a mode button press, the
 * splash-loaded event or InitializeForType; it clears the canvas mode and opens the splash panel
 * for the chosen mode. InitializeHeaderForType instead switches the canvas straight to the mode of
 * an asset type. Both paths enable the shadow on every button except the one for the active mode.
 */
using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;


namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class EditorHeader : MonoBehaviour
    {
        [SerializeField]
        private EditorSceneController _controller;
        [SerializeField]
        private RectTransform _selfRect;
        [SerializeField]
        private Image _image;
        [SerializeField]
        private EditorSplashPanel _splashPanel;
        [SerializeField]
        private EditorModeButton[] _modeButtons;
        private EditorState _editorState;
        
        private void Awake()
        {
            // Cached here because OnEnable, which Unity calls after Awake, subscribes to this
            // state's event.
            _editorState = EditorState.Instance;
        
            foreach (var btn in _modeButtons)
            {
                btn.gameObject.SetActive(false);
            }
        }

        public void InitializeHeaderForType(System.Type assetType)
        {
            var mode = EditorState.GetModeForType(assetType);
            _controller.SwitchCanvasMode(mode);
            UpdateColor(mode);

            foreach (var btn in _modeButtons)
            {
                btn.gameObject.SetActive(true);
                // A button without a shadow marks the current mode; every other button gets its
                // shadow back.
                btn.Shadow.enabled = btn.Mode != mode;
            }
        }

        /// <summary>
        /// Any type other than the four asset types listed matches no branch and leaves the header
        /// unchanged.
        /// </summary>
        public void InitializeForType(System.Type assetType)
        {
            if (assetType == typeof(Decoration))
            {
                Initialize(EditorState.Mode.Art);
            }
            else if (assetType == typeof(Character))
            {
                Initialize(EditorState.Mode.Character);
            }
            else if (assetType == typeof(Background))
            {
                Initialize(EditorState.Mode.Background);
            }
            else if (assetType == typeof(Game))
            {
                Initialize(EditorState.Mode.Game);
            }
        }

        public void Initialize(EditorState.Mode selectedMode)
        {
            // The canvas is set to Mode.None so that no editor canvas shows while the splash panel
            // for the chosen mode is up.
            _controller.SwitchCanvasMode(EditorState.Mode.None);
            _splashPanel.Initialize(selectedMode);
            UpdateColor(selectedMode);

            foreach (var btn in _modeButtons)
            {
                btn.gameObject.SetActive(true);
                btn.Shadow.enabled = btn.Mode != selectedMode;
            }
        }

        private void OnEnable()
        {
            foreach (var btn in _modeButtons)
            {
                btn.OnSelect += HandleModeButtonPressed;
            }
            // The splash-loaded event passes a mode, so Initialize can be its handler directly.
            // OnDisable removes both subscriptions to match.
            _editorState.OnSplashLoaded += Initialize;
        }

        private void OnDisable()
        {
            foreach (var btn in _modeButtons)
            {
                btn.OnSelect -= HandleModeButtonPressed;
            }
            _editorState.OnSplashLoaded -= Initialize;
        }

        private void HandleModeButtonPressed(EditorModeButton btn)
        {
            Initialize(btn.Mode);
        }

        public void UpdateColor(EditorState.Mode mode)
        {
            // The tint fades in over the fast UI speed. A mode with no case, such as None, keeps
            // the current color.
            switch (mode)
            {
                case EditorState.Mode.Art:
                    _image.DOColor(UIColorBank.orangeMedium, UIAnimationManager.speedFast);
                    break;
                case EditorState.Mode.Background:
                    _image.DOColor(UIColorBank.greenMedium, UIAnimationManager.speedFast);
                    break;
                case EditorState.Mode.Character:
                    _image.DOColor(UIColorBank.editorBlueMedium, UIAnimationManager.speedFast);
                    break;
                case EditorState.Mode.Game:
                    _image.DOColor(UIColorBank.purpleMedium, UIAnimationManager.speedFast);
                    break;
            }
        }
    }
}
