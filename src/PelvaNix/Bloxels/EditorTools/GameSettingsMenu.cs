/*
 * The settings panel that ties the setting selectors, the pose, fill and cartridge sliders, and
 * the title field to the controller and the UICartridge preview. Each value change goes into the
 * metadata's settings and is saved right away. Show and Hide run three unscaled-time tweens plus a
 * gear spin. Opening grows the height and fades in the overlay together, then fades in the
 * content; closing fades the content out first, then shrinks the height and fades the overlay.
 * Only one selector is active at a time. The menu deactivates itself when the closing overlay fade
 * completes.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class GameSettingsMenu : MonoBehaviour
    {
        [SerializeField]
        private GameSettingsController _controller = null;

        [SerializeField]
        private Slider _poseSlider = null;
        [SerializeField]
        private Slider _fillSlider = null;
        [SerializeField]
        private Slider _cartridgeSlider = null;
        [SerializeField]
        private TMP_InputField _titleInput = null;
        /// <summary>
        /// The graphics setters stop at the first selector of the matching type, so any further
        /// selector of that type is never updated.
        /// </summary>
        [SerializeField]
        private GameSettingSelector[] _gameSettingSelectors = null;
        [SerializeField]
        private UICartridge _uiCartridge = null;
        [SerializeField]
        private GameObject _container = null;
        [SerializeField]
        private UIInteractable _overlayInteraction = null;

        [SerializeField]
        private Graphic _backingPanelGraphic = null;
        [SerializeField]
        private LayoutElement _menuContentLayout = null;
        [SerializeField]
        private CanvasGroup _contentCanvasGroup = null;

        [SerializeField]
        private float _openAndCloseTransitionDuration = UIAnimationManager.speedMedium;
        [SerializeField]
        private float _contentFadeTransitionDuration = UIAnimationManager.speedFast;
        /// <summary>
        /// The preferred height the content grows to when opening and shrinks from when closing.
        /// </summary>
        [SerializeField]
        private float _menuContentTargetHeight = 0f;
        [SerializeField]
        private RectTransform _toolbarGearButton;

        private BetterGraphicColorTween _overlayFadeTween;
        private PreferredHeightTween _contentSizeTween;
        private CanvasGroupAlphaTween _contentFadeTween;

        [SerializeField]
        private Color _backingPanelTint;
        [SerializeField]
        private Color _backingPanelHiddenTint;

        private GameMetaData _gameMetaData;
        private GameSettingSelector _activeSelector;
        private Character _character;


        private void Awake()
        {
            // Using unscaled time lets the animations run even when Time.timeScale is zero; the
            // start and end values set here are rewritten by Show and Hide.
            _overlayFadeTween = new BetterGraphicColorTween(_backingPanelGraphic, _backingPanelHiddenTint, _backingPanelTint, useUnscaledTime: true);
            _contentSizeTween = new PreferredHeightTween(_menuContentLayout, 0f, _menuContentTargetHeight, useUnscaledTime: true);
            _contentFadeTween = new CanvasGroupAlphaTween(_contentCanvasGroup, 0f, 1f, useUnscaledTime: true);
        }

        private void OnEnable()
        {
            foreach (var item in _gameSettingSelectors)
            {
                item.OnSelect += HandleSettingSelector;
            }
            _fillSlider.onValueChanged.AddListener(HandleFill);
            _poseSlider.onValueChanged.AddListener(HandlePose);
            _cartridgeSlider.onValueChanged.AddListener(HandleCartridge);
            _titleInput.onValueChanged.AddListener(HandleTextInput);
            // Tapping the overlay closes the menu through the controller, which also closes
            // pickers and saves.
            _overlayInteraction.OnClick += _controller.HideMenu;
            // The fade-complete handler finishes closing the menu, so it must stay subscribed
            // while the menu is enabled.
            _overlayFadeTween.OnComplete += HandleOverlayFadeComplete;
            _controller.OnMusicSet += SetMusicGraphics;

        }

        private void OnDisable()
        {
            foreach (var item in _gameSettingSelectors)
            {
                item.OnSelect -= HandleSettingSelector;
            }
            _fillSlider.onValueChanged.RemoveListener(HandleFill);
            _poseSlider.onValueChanged.RemoveListener(HandlePose);
            _cartridgeSlider.onValueChanged.RemoveListener(HandleCartridge);
            _titleInput.onValueChanged.RemoveListener(HandleTextInput);
            _overlayInteraction.OnClick -= _controller.HideMenu;
            _overlayFadeTween.OnComplete -= HandleOverlayFadeComplete;
            _controller.OnMusicSet -= SetMusicGraphics;
        }

        public void InitializeForMetaData(GameMetaData gameMetaData)
        {
            // Stored first, because InitializeCartridge builds CartridgeOptions from this field.
            _gameMetaData = gameMetaData;

            // Slider ranges must be set before the values below are assigned, because a Slider
            // clamps its value to its current min and max.
            InitializeCartridge(_gameMetaData.character);

            _titleInput.text = _gameMetaData.title;
            _cartridgeSlider.value = _gameMetaData.settings.Cartridge;
            _fillSlider.value = _gameMetaData.settings.CartridgeFillColor;
            _poseSlider.value = _gameMetaData.settings.CartridgePose;
          
            // onValueChanged fires only when the value actually changes, so fill and pose are
            // applied explicitly to keep the preview and the saved settings in sync even when a
            // value equals the slider's previous one.
            HandleFill(_fillSlider.value);
            HandlePose(_poseSlider.value);
           
            SetBackgroundGraphics(_gameMetaData.asset.AssetData.background);  
           
            SetMusicGraphics(_gameMetaData);
        }

        public void InitializeCartridge(Character character)
        {
            var cartOptions = new CartridgeOptions(_gameMetaData);
            _character = character;
            // Whole numbers make the byte casts in the handlers exact.
            _fillSlider.wholeNumbers = true;
            _poseSlider.wholeNumbers = true;
            _cartridgeSlider.wholeNumbers = true;
            _poseSlider.minValue = 0;
            // One pose step per frame: for example, six frames give poses 0 to 5.
            _poseSlider.maxValue = cartOptions.frames.Count - 1;
            _fillSlider.minValue = 0;
            // The fill value is used as an index into ColorUtilities.AllPaletteColors by
            // UICartridge.SetFill.
            _fillSlider.maxValue = 128;
            _cartridgeSlider.minValue = 0;
            // Eight cartridge choices, 0 to 7; UICartridge.SetCartridge throws when a choice
            // exceeds its art array.
            _cartridgeSlider.maxValue = 7;

            _uiCartridge.Initialize(cartOptions);
            SetHeroGraphics(_character);
        }

        private void SetHeroGraphics(Character character)
        {
            foreach (var selector in _gameSettingSelectors)
            {
                if (selector.type == GameSettingSelector.GameSettingType.Hero)
                {
                    //This sets the asset picker button graphic
                    selector.SetGraphic(character.States[0].Frames[0]);
                    break;
                }
            }
        }

        public void SetBackgroundGraphics(Background background)
        {
            foreach (var selector in _gameSettingSelectors)
            {
                if (selector.type == GameSettingSelector.GameSettingType.Background)
                {
                    selector.SetGraphic(background);
                    break;
                }
            }
        }

        private void SetMusicGraphics(GameMetaData gameMetaData)
        {
            // Falls back to track 0 when the stored index is out of range; with five tracks and
            // GlobalMusic 7, Tracks[0] is shown. Tracks must hold at least one entry.
            TrackInfo showTrack = _controller.MusicLibrary.Tracks[0];
            if(gameMetaData.settings.GlobalMusic < _controller.MusicLibrary.Tracks.Length)
            {
                showTrack = _controller.MusicLibrary.Tracks[gameMetaData.settings.GlobalMusic];
            }
            foreach (var selector in _gameSettingSelectors)
            {
                if (selector.type == GameSettingSelector.GameSettingType.Music)
                {
                    //This sets the asset picker button graphic for music itns
                    selector.SetGraphic(showTrack.sprite);
                    break;
                }
            }
        }

        /// <summary>
        /// Subscribed to the controller's OnMusicSet, so the button changes only after a track is
        /// chosen.
        /// </summary>
        private void SetMusicGraphics(TrackInfo currentTrack)
        {
            foreach (var selector in _gameSettingSelectors)
            {
                if (selector.type == GameSettingSelector.GameSettingType.Music)
                {
                    //This sets the asset picker button graphic for music items will only change after ok is clicked
                    selector.SetGraphic(currentTrack.sprite);
                    break;
                }
            }
        }

        private void HandleSettingSelector(GameSettingSelector selector)
        {
            // Clicking the active selector again only clears its outline and returns without
            // calling the controller; clicking another selector moves the outline to it and opens
            // its picker.
            if (selector == _activeSelector)
            {
                DeActivateCurrentSettingSelector();
                return;
            }

            if (_activeSelector != null) { _activeSelector.DeActivate(); }
            _activeSelector = selector;
            _activeSelector.Activate();

            _controller.OpenPickerForType(_activeSelector.type);
        }
        
        public void DeActivateCurrentSettingSelector()
        {
            // Does nothing when no selector is active.
            if (_activeSelector == null) { return; }
            _activeSelector.DeActivate();
            _activeSelector = null;
        }

        public void Show()
        {
            // Activating the object runs OnEnable, attaching listeners. HandleShowMenuStart moves
            // the toolbar above the overlay before any tween starts.
            gameObject.SetActive(true);
            _container.gameObject.SetActive(true);
            _controller.HandleShowMenuStart();

            _overlayFadeTween.ChangeValues(_backingPanelHiddenTint, _backingPanelTint);
            _overlayFadeTween.Replay(_openAndCloseTransitionDuration);

            _contentSizeTween.ChangeValues(0f, _menuContentTargetHeight);
            _contentSizeTween.Replay(_openAndCloseTransitionDuration);

            _contentFadeTween.ChangeValues(0f, 1f);
            // The content fades in over the fast duration after waiting the full open duration, so
            // it appears once the height has finished growing.
            _contentFadeTween.ReplayDelayed(_contentFadeTransitionDuration, _openAndCloseTransitionDuration);

            // FastBeyond360 makes the -360 target a full turn instead of no turn; OnComplete
            // resets the rotation so repeated spins don't pile up.
            _toolbarGearButton
                .DOLocalRotate(new Vector3(0, 0, -360), _openAndCloseTransitionDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .OnComplete(() => _toolbarGearButton.localRotation = Quaternion.identity);
        }

        public void Hide()
        {
            _contentFadeTween.ChangeValues(1f, 0f);
            _contentFadeTween.Replay(_contentFadeTransitionDuration);

            _contentSizeTween.ChangeValues(_menuContentTargetHeight, 0f);
            // Waits for the content fade-out before shrinking, the reverse of the opening order.
            _contentSizeTween.ReplayDelayed(_openAndCloseTransitionDuration, _contentFadeTransitionDuration);

            _overlayFadeTween.ChangeValues(_backingPanelTint, _backingPanelHiddenTint);
            _overlayFadeTween.ReplayDelayed(_openAndCloseTransitionDuration, _contentFadeTransitionDuration);

            // Spins the other way, delayed to match the shrink.
            _toolbarGearButton
                .DOLocalRotate(new Vector3(0, 0, 360), _openAndCloseTransitionDuration, RotateMode.FastBeyond360)
                .SetEase(Ease.Linear)
                .SetDelay(_contentFadeTransitionDuration)
                .OnComplete(() => _toolbarGearButton.localRotation = Quaternion.identity);
        }

        private void HandleFill(float val)
        {
            // The slider bounds (0–128, 0–7 and frame count − 1) keep values within a byte.
            byte option = (byte)val;
            _uiCartridge.SetFill(option);
            _gameMetaData.settings.SetFillColor(option);
            // Each slider step saves the project, so dragging saves many times.
            _controller.SaveSettings();
        }

        private void HandlePose(float val)
        {
            byte option = (byte)val;
            _uiCartridge.SetPose(_character, option);
            _gameMetaData.settings.SetPose(option);
            _controller.SaveSettings();
        }

        private void HandleCartridge(float val)
        {
            byte option = (byte)val;
            _uiCartridge.SetCartridge(option);
            _gameMetaData.settings.SetCartridge(option);
            _controller.SaveSettings();
        }

        private void HandleTextInput(string text)
        {
            _controller.SetTitle(text);
        }

        private void HandleOverlayFadeComplete()
        {
            // OnComplete fires after both the opening and the closing fades. An end alpha other
            // than the visible tint's means closing has finished, so this test needs the hidden
            // and visible tints to differ in alpha.
            if (!Mathf.Approximately(_overlayFadeTween.EndValue.a, _backingPanelTint.a))
            {
                _controller.HandleHideMenuComplete();
                _container.gameObject.SetActive(false);
                gameObject.SetActive(false);
                SoundManager.Instance.PlayEditorMusic();
            }
        }
    }
}
