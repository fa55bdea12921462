/*
 * Edits the behaviour settings of the character placed on an enemy block.
 * InitializeFromCurrentBlockData puts a newly built Character on the block, keeps its Config in
 * _configData, and sets every slider, radio button, speed animation and size icon from it. Each
 * slider and radio handler clamps its input and writes it straight into _configData, so edits land
 * on the block's character as they are made. Save runs the save callback and hides, while cancel
 * only hides. Picking a character from the library replaces the asset and re-runs the initializer.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class ConfigPopupEnemy : ConfigPopupBase
    {
        #region Fields

        [SerializeField] Button _characterSwapButton;
        [SerializeField] Button _characterEditButton;
        [SerializeField] Button _cancelButton;
        [SerializeField] Button _saveButton;

        [SerializeField] GameObject[] _speedAnimationContainers;

        [SerializeField] Sprite[] _sizeIcons;
        [SerializeField] Image _sizeIconDisplay;

        [SerializeField] SliderSimple _speed;
        [SerializeField] SliderSimple _size;
        [SerializeField] SliderSimple _health;

        [SerializeField] RadioButtonController _deathFX;
        [SerializeField] RadioButtonController _jumpPower;
        [SerializeField] RadioButtonController _jumpFX;
        [SerializeField] RadioButtonController _flyFX;
        [SerializeField] RadioButtonController _attackStyle;
        [SerializeField] RadioButtonController _attackFX;

        [SerializeField] CharacterLabRadioButton _stompButton;

        [SerializeField] GameObject _jumpAndFlyFXContainer;

        [Header("Top Down Specific"), Space]
        [SerializeField] GameObject _panelJump;
        [SerializeField] RectTransform _rectPanelConfigOptions;
        /// <summary>
        /// Panel size with the jump panel shown; Awake overwrites it from the live RectTransform.
        /// _sizeWithoutJumpPanel is used for TopDown instead.
        /// </summary>
        [SerializeField] Vector2 _fullSize;
        [SerializeField] Vector2 _sizeWithoutJumpPanel;

        /// <summary>
        /// Config of the character currently on the block. Every handler writes into it, and it is
        /// null after Uninitialize.
        /// </summary>
        CharacterConfig _configData;

        #endregion

        /// <summary>
        /// Reads the size before InitializeFromCurrentBlockData can shrink the panel for TopDown,
        /// so _fullSize keeps the unshrunk size rather than the serialized one.
        /// </summary>
        private void Awake()
        {
            //Initialize size panel while it is being rendered
            _fullSize = _rectPanelConfigOptions.sizeDelta;
        }

        #region Abstract Overrides

        protected override void InitializeFromCurrentBlockData()
        {
            var gameType = _gameEditorState.gameSettings.EngineType;

            //special case for char lab, which works for all game engines right now except Bubble Game
            _panelJump.SetActive(gameType != GameSettings.Type.TopDown);
            _stompButton.SetController(_gameEditorState);

            // Only TopDown gets the size without the jump panel; every other engine gets the full
            // panel size.
            _rectPanelConfigOptions.sizeDelta = gameType != GameSettings.Type.TopDown ? _fullSize : _sizeWithoutJumpPanel;

            //get character
            Character character = null;
            var block = _blockData.block;

            // A Decoration or Character asset is turned into a new Character. Any other asset
            // leaves character null; that null is stored on the block, and the Config read below
            // then throws.
            if (block.Asset is Decoration decoration)
            {
                character = new Character(decoration);
            }
            else if (block.Asset is Character existingCharacter)
            {
                character = new Character(existingCharacter);
            }

            block.Asset = character; //update the ref

            // The handlers change this object in place, so there is no separate commit step: the
            // block's character already carries the edits when the save callback runs.
            _configData = character.Config;

            //initialize sliders
            _speed.value = (byte)_configData.speed;
            _size.value = (byte)_configData.size;
            _health.value = _configData.health;

            //initialize radio button states
            _deathFX.SetActiveButtonWithoutEvent((byte)_configData.deathFX);
            _jumpPower.SetActiveButtonWithoutEvent((byte)_configData.jumpPower);
            _jumpFX.SetActiveButtonWithoutEvent((byte)_configData.jumpFX);
            _flyFX.SetActiveButtonWithoutEvent((byte)_configData.jumpFX); //just use jumpFX since it's the internal representation have both jump and fly state
            _attackStyle.SetActiveButtonWithoutEvent((byte)_configData.attackStyle);
            _attackFX.SetActiveButtonWithoutEvent((byte)_configData.attackFX);

            //handle speed animation state
            for (int i = 0; i < _speedAnimationContainers.Length; ++i)
            {
                // Only the container whose index equals the speed is shown. For example, speed 1
                // shows container 1 and hides containers 0 and 2.
                _speedAnimationContainers[i].SetActive((byte)_configData.speed == i);
            }

            //update size energy icon
            _sizeIconDisplay.sprite = _sizeIcons[((int)_configData.size)];

            //update jumpFX and flyFX radio button states
            SetJumpFlyFXRadioStates(_configData.jumpPower);
        }

        /// <summary>
        /// Single keeps the jump FX buttons visible but disabled, and hides fly FX and the shared
        /// container. Multi shows the container and enabled jump FX buttons. Any other power shows
        /// the container with fly FX in place of jump FX. Both controllers edit the same jumpFX
        /// field.
        /// </summary>
        private void SetJumpFlyFXRadioStates(CharacterConfig.JumpPower power)
        {
            if (power == CharacterConfig.JumpPower.Single)
            {
                //if user has chosen no power, disable character jumpFX radio button and hide flyFX radio button and container
                _jumpFX.gameObject.SetActive(true);
                _jumpFX.DisableRadioButtons();

                _flyFX.gameObject.SetActive(false);
                _jumpAndFlyFXContainer.SetActive(false);
            }
            else if (power == CharacterConfig.JumpPower.Multi)
            {
                //if user has chosen jetpack power, show both jumpFX/flyFX radio button and container
                _jumpAndFlyFXContainer.SetActive(true);

                _jumpFX.gameObject.SetActive(true);
                _jumpFX.EnableRadioButtons();

                _flyFX.gameObject.SetActive(false);
            }
            else
            {
                //if user has chosen single or double jump, show just the jumpFX radio button container
                _jumpAndFlyFXContainer.SetActive(true);

                _jumpFX.gameObject.SetActive(false);
                _flyFX.gameObject.SetActive(true);
            }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Only this path runs the save callback; the cancel button calls Hide directly.
        /// </summary>
        private void SaveAndHide()
        {
            _saveCallback?.Invoke();
            Hide();
        }

        /// <summary>
        /// Opens the My Stuff character library. Once the chosen character finishes downloading, it
        /// becomes the block's asset, the preview shows its first state, and the popup is re-read
        /// from it before the overlay closes.
        /// </summary>
        private void ShowCharacterLibrary()
        {
            LibraryOverlay.TryShow(
                    AssetType.Character,
                    viewSelectedAction: view =>
                    {
                        var characterView = view as CharacterContentView;
                        characterView.DownloadAsset(metaData =>
                        {
                            var character = new Character(metaData.Asset as Character);
                            _blockData.block.Asset = character;
                            // Expects the downloaded character to have at least one state.
                            assetDisplay.Initialize(character.States[0]);

                            // Re-running the initializer wraps this character in another new
                            // Character and rebinds _configData, so later edits go to the latest
                            // asset.
                            InitializeFromCurrentBlockData();
                            LibraryOverlay.Hide();
                        });
                    },
                    hideCallback: null,
                    category: LibraryController.Category.MyStuff,
                    overlayEffect: TapOverlayEffect.DarkenedGrayscale,
                    transitionDirection: Direction.Down);
        }

        #endregion

        #region Subscriptions

        protected override void SubscribeUI()
        {
            base.SubscribeUI();

            // The swap and edit buttons both open the same library flow.
            _characterSwapButton.onClick.AddListener(ShowCharacterLibrary);
            _characterEditButton.onClick.AddListener(ShowCharacterLibrary);
            _cancelButton.onClick.AddListener(Hide);
            _saveButton.onClick.AddListener(SaveAndHide);

            //Slider listeners
            _speed.OnValueChanged.AddListener(SetSpeed);
            _size.OnValueChanged.AddListener(SetSize);
            _health.OnValueChanged.AddListener(SetHealth);

            //Radio listeners
            _deathFX.OnChoiceSelected += SetDeathFX;
            _jumpPower.OnChoiceSelected += SetJumpPower;
            _jumpFX.OnChoiceSelected += SetJumpFX;
            // Fly FX shares the jumpFX field, so both controllers feed the same handler.
            _flyFX.OnChoiceSelected += SetJumpFX;
            _attackStyle.OnChoiceSelected += SetAttackStyle;
            _attackFX.OnChoiceSelected += SetAttackFX;
        }

        /// <summary>
        /// Must remove exactly what SubscribeUI added. Method-group delegates compare equal by
        /// target and method, so these removals match the earlier additions.
        /// </summary>
        protected override void UnsubscribeUI()
        {
            base.UnsubscribeUI();

            _characterSwapButton.onClick.RemoveListener(ShowCharacterLibrary);
            _characterEditButton.onClick.RemoveListener(ShowCharacterLibrary);
            _cancelButton.onClick.RemoveListener(Hide);
            _saveButton.onClick.RemoveListener(SaveAndHide);

            _speed.OnValueChanged.RemoveListener(SetSpeed);
            _size.OnValueChanged.RemoveListener(SetSize);
            _health.OnValueChanged.RemoveListener(SetHealth);

            _deathFX.OnChoiceSelected -= SetDeathFX;
            _jumpPower.OnChoiceSelected -= SetJumpPower;
            _jumpFX.OnChoiceSelected -= SetJumpFX;
            _flyFX.OnChoiceSelected -= SetJumpFX;
            _attackStyle.OnChoiceSelected -= SetAttackStyle;
            _attackFX.OnChoiceSelected -= SetAttackFX;
        }

        #endregion

        protected override void Uninitialize()
        {
            assetDisplay.UnInitialize();
            _configData = null;
        }

        #region Slider Events

        /// <summary>
        /// Truncates the value to a byte and clamps it to 0–2: 1.8 becomes 1, 3.0 becomes 2, and
        /// -0.5 becomes 0.
        /// </summary>
        private void SetSpeed(float value)
        {
            //keep the value within the 3 segment range
            if (value < 0f)
            {
                value = 0f;
            }
            if ((byte)value >= 3)
            {
                value = 2f;
            }

            // The old container is hidden using the speed before it is overwritten. Reading the
            // speed after the assignment would leave the previous animation showing.
            _speedAnimationContainers[(int)_configData.speed].SetActive(false);
            _configData.speed = (CharacterConfig.Speed)((byte)value);
            _speedAnimationContainers[(int)_configData.speed].SetActive(true);
        }

        private void SetSize(float value)
        {
            //keep the value within the 3 segment range
            if (value < 0f)
            {
                value = 0f;
            }
            if ((byte)value >= 3)
            {
                value = 2f;
            }

            _configData.size = (CharacterConfig.Size)((byte)value);
            // _sizeIcons needs one sprite per size, indexed 0–2.
            _sizeIconDisplay.sprite = _sizeIcons[((int)_configData.size)];
        }

        private void SetHealth(float value)
        {
            // The cast truncates, so 4.9 becomes 4. Anything outside MIN_HEALTH..MAX_HEALTH is
            // then clamped to the nearer bound.
            byte health = (byte)value; //6 segment slider, handles all value guarding
            if(health < CharacterConfig.MIN_HEALTH || health > CharacterConfig.MAX_HEALTH)
            {
                health = (byte)Mathf.Clamp(health, CharacterConfig.MIN_HEALTH, CharacterConfig.MAX_HEALTH);//make sure our value will work with ConfigHudSingle and round to the nearest int
            }
                
            _configData.health = health;
        }

        #endregion

        #region Radio Events 

        private void SetDeathFX(int value)
        {
            // The check looks only at the low byte of the index, so 5 becomes 2. The same byte
            // cast is used when the value is stored.
            if ((byte)value >= 3)
            {
                value = 2;
            }

            _configData.deathFX = (CharacterConfig.DeathFX)((byte)value);
        }

        private void SetJumpPower(int value)
        {
            if ((byte)value >= 3)
            {
                value = 2;
            }

            _configData.jumpPower = (CharacterConfig.JumpPower)((byte)value);

            // Changing jump power also changes which FX controllers are visible and enabled.
            SetJumpFlyFXRadioStates(_configData.jumpPower);
        }

        private void SetJumpFX(int value)
        {
            if ((byte)value >= 3)
            {
                value = 2;
            }

            // Both controllers are set so that whichever one is visible shows the same choice.
            _jumpFX.SetActiveButtonWithoutEvent(value);
            _flyFX.SetActiveButtonWithoutEvent(value);

            _configData.jumpFX = (CharacterConfig.JumpFX)((byte)value);
        }

        private void SetAttackStyle(int value)
        {
            // Only two attack styles are accepted here, so indices above 1 are clamped to 1.
            if ((byte)value >= 2)
            {
                value = 1;
            }

            _configData.attackStyle = (CharacterConfig.AttackStyle)((byte)value);
        }

        private void SetAttackFX(int value)
        {
            if ((byte)value >= 3)
            {
                value = 2;
            }

            _configData.attackFX = (CharacterConfig.AttackFX)((byte)value);
        }

        #endregion

    }

}
