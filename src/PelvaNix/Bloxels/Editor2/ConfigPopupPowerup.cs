/*
 * Configures a power-up block as either a character swap or a health pickup. Show clones the
 * game's hero and hooks the type radio controller, and InitializeFromCurrentBlockData picks the
 * view from the block's current config type. ShowCharacterLab and ShowHealthConfig each put a
 * cached config object on the block, creating a default on first use. Switching between the two
 * types therefore keeps the edits made to each, until Hide clears the caches, runs the save
 * callback and unhooks the listeners. In character mode the lab calls back through the
 * ICharacterLabSlimListener methods, which write into the PowerupCharacter's character config.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities.UI;
using System;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class ConfigPopupPowerup : ConfigPopupBase, IConfigPopup, ICharacterLabSlimListener
    {
        #region Fields

        [Header("General"), Space]
        [SerializeField] RadioButtonController _configTypeController;
        [SerializeField] TextMeshProUGUI _title;
        /// <summary>
        /// Refilled on every initialization. HandleConfigTypeSelection runs the entry at the
        /// selected button index.
        /// </summary>
        Action[] _configTypeSelectActions;

        [Header("Character Lab"), Space]
        [SerializeField] RectTransform _characterLabContainer;
        [SerializeField] RectTransform _characterSwapQuickSelectContainer;
        [SerializeField] CharacterLabSlim _characterLab;

        [Header("Health Powerup"), Space]
        [SerializeField] RectTransform _healthPowerupContainer;
        [SerializeField] SliderSimple _healthPowerupSlider;
        [SerializeField] TextMeshProUGUI _healthPowerupDescription; //Updates for value changes

        [Header("Top Down Specific"), Space]
        [SerializeField] GameObject _jumpPanel;
        [SerializeField] CharacterLabRadioButton _stompButton;

        /// <summary>
        /// Seed for a new character-swap config when none is cached.
        /// </summary>
        Character _heroClone;

        /// <summary>
        /// Per-type configs kept while the popup is open. The one for the type being shown is also
        /// the block's configData.
        /// </summary>
        PowerupHealth _cachedHealthPowerup;
        PowerupCharacter _cachedCharacterPowerup;

        /// <summary>
        /// Placed around the recovery value; for example, 3 gives "This item will recover up to
        /// &lt;color=red&gt;3&lt;/color&gt; life points when collected.", with the number rendered
        /// in red.
        /// </summary>
        const string HEALTH_DESC_PREFIX = "This item will recover up to <color=red>";
        const string HEALTH_DESC_SUFFIX = "</color> life points when collected.";

        const string HEALTH_TEXT = "HEALTH";
        const string CHARACTER_SWAP_TEXT = "CHARACTER SWAP";

        #endregion

        #region Overrides

        public override void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData, ITransitionListener transitionListener, Action saveCallback)
        {
            base.Show(gameEditorState, blockData, transitionListener, saveCallback);

            //character lab setup
            _stompButton.SetController(_gameEditorState);
            _heroClone = gameEditorState.game.AssetData.character.Clone(); //NOTE - need to clone it so the power ups don't update that reference!
            // Hooked here and unhooked in Hide rather than in SubscribeUI.
            _configTypeController.OnChoiceSelected += HandleConfigTypeSelection;

            // The jump panel is hidden only for TopDown games.
            _jumpPanel.SetActive(gameEditorState.gameSettings.EngineType != GameSettings.Type.TopDown);
        }

        public override void Hide()
        {
            // The caches are cleared after base.Hide, and the block keeps whichever config was
            // assigned last. The save callback then persists that choice.
            base.Hide();

            //removes cache in case player switches power up type
            _cachedHealthPowerup = null;
            _cachedCharacterPowerup = null;

            _saveCallback?.Invoke();
            _healthPowerupSlider.OnValueChanged.RemoveListener(HealthPowerupAdjusted);

            _configTypeController.OnChoiceSelected -= HandleConfigTypeSelection;
        }

        protected override void InitializeFromCurrentBlockData()
        {
            // Button index 0 runs ShowCharacterLab and index 1 runs ShowHealthConfig.
            _configTypeSelectActions = new Action[] { ShowCharacterLab, ShowHealthConfig };

            // A null config falls through to the default case.
            switch (_blockData.block.configData)
            {
                case PowerupHealth powerupHealth:
                    {
                        _cachedHealthPowerup = powerupHealth; //cache if user is swapping back and forth
                        _configTypeController.SetActiveButtonWithoutEvent((int)PowerupConfig.Choice.Health);
                        ShowHealthConfig();
                        break;
                    }
                case PowerupCharacter powerupCharacter:
                    {
                        _cachedCharacterPowerup = powerupCharacter; //cache if user is swapping back and forth
                        _configTypeController.SetActiveButtonWithoutEvent((int)PowerupConfig.Choice.Character);
                        ShowCharacterLab();
                        break;
                    }
                // Jetpack selects the Character button but calls no Show method, so the panels and
                // configData stay as they were.
                case PowerupJetpack powerupJetpack: 
                    {
                        _configTypeController.SetActiveButtonWithoutEvent((int)PowerupConfig.Choice.Character);
                        break;
                    }
                default:
                    Debug.LogError("Not Implemented");
                    break;
            }
        }

        /// <summary>
        /// Indices at or past the array length fall back to entry 0; for example, index 2 shows the
        /// character lab.
        /// </summary>
        void HandleConfigTypeSelection(int i)
        {
            if(i >= _configTypeSelectActions.Length)
            {
                _configTypeSelectActions[0].Invoke();//revert to character
            }
            else
            {
                _configTypeSelectActions[i].Invoke();//select the correct power up
            }
        }

        #endregion

        /// <summary>
        /// Use the disable/enable pattern for quick access between powerup types
        /// </summary>
        void ShowCharacterLab()
        {
            _title.SetText(CHARACTER_SWAP_TEXT);
            _characterLabContainer.gameObject.SetActive(true);
            _characterSwapQuickSelectContainer.gameObject.SetActive(true);

            _healthPowerupContainer.gameObject.SetActive(false);

            //Set Powerup config data
            if (_cachedCharacterPowerup == null)
            {
                // Falls back to a clone of the default character when there is no hero clone.
                _cachedCharacterPowerup = new PowerupCharacter(_heroClone ?? DefaultAssets.Instance.DefaultCharacter.Clone());
            }

            // Writing the cached object back makes it the block's config again after a switch from
            // health.
            _blockData.block.configData = _cachedCharacterPowerup;//Reset the config data
            InitForCharacterSwap(_cachedCharacterPowerup);

            //Remove listener for Health Powerup
            _healthPowerupSlider.OnValueChanged.RemoveListener(HealthPowerupAdjusted);
            // Rebinds the stomp button to the current editor state each time the lab is shown. The
            // line above drops the health slider listener, so moving that slider no longer writes
            // into a health config.
            _stompButton.SetController(_gameEditorState);
        }

        void ShowHealthConfig()
        {
            _title.SetText(HEALTH_TEXT);
            _characterLabContainer.gameObject.SetActive(false);
            _characterSwapQuickSelectContainer.gameObject.SetActive(false);

            _healthPowerupContainer.gameObject.SetActive(true);
            if (_cachedHealthPowerup == null)
            {
                _cachedHealthPowerup = new PowerupHealth(PowerupHealth.DEFAULT_RECOVERY_POINTS);
            }

            _blockData.block.configData = _cachedHealthPowerup; //Reset the config data
            InitForHealthPowerup(_cachedHealthPowerup);

            // Added after the slider is positioned from the config. ShowCharacterLab and Hide
            // remove it again.
            _healthPowerupSlider.OnValueChanged.AddListener(HealthPowerupAdjusted);
        }

        /// <summary>
        /// Expects the block to hold a PowerupCharacter, which is true while the character lab is
        /// shown. The downloaded character is wrapped in a new Character, set on that config, and
        /// pushed into the lab's preview and controls.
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
                            (_blockData.block.configData as PowerupCharacter).SetCharacter(character);
                            _characterLab.UpdateCharacterPreview(character);
                            _characterLab.SetUIFromConfig(character.Config);

                            LibraryOverlay.Hide();
                        });
                    },
                    hideCallback: null,
                    category: LibraryController.Category.MyStuff,
                    overlayEffect: TapOverlayEffect.DarkenedGrayscale,
                    transitionDirection: Direction.Down);
        }

        void InitForCharacterSwap(PowerupCharacter powerupCharacter)
        {
            _characterLab.Initialize(this, powerupCharacter.character);
            _characterLab.SetUIFromConfig(powerupCharacter);
        }

        void InitForHealthPowerup(PowerupHealth powerupHealth)
        {
            _healthPowerupSlider.value = powerupHealth.recoveryPoints;
            _healthPowerupDescription.SetText($"{HEALTH_DESC_PREFIX}{powerupHealth.recoveryPoints}{HEALTH_DESC_SUFFIX}");
        }

        /// <summary>
        /// The text shows the raw float while the stored value is truncated: 4.5 displays "4.5" but
        /// is saved as 4. Expects the block to hold a PowerupHealth.
        /// </summary>
        void HealthPowerupAdjusted(float val)
        {
            _healthPowerupDescription.SetText($"{HEALTH_DESC_PREFIX}{val}{HEALTH_DESC_SUFFIX}");
            _characterLab.Validate((byte)val, 1, 9);
            (_blockData.block.configData as PowerupHealth).recoveryPoints = (byte)val;
        }

        #region Character Lab Methods

        public void OnCharacterSelectButtonClicked()
        {
            ShowCharacterLibrary();
        }

        /// <summary>
        /// Each lab callback reads the PowerupCharacter off the block and writes one field of its
        /// character's Config. Speed and size also refresh the lab graphics; the others only store
        /// the value.
        /// </summary>
        public void OnLabSpeedAdjusted(float val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.speed = (CharacterConfig.Speed)((byte)val);
            _characterLab.SetSpeedGraphics((byte)val);
        }

        public void OnLabSizeAdjusted(float val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.size = (CharacterConfig.Size)((byte)val);
            _characterLab.SetSizeGraphics((byte)val);
        }

        public void OnLabHealthAdjusted(float val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.health = (byte)val;
        }

        public void OnLabDeathFX(int val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.deathFX = (CharacterConfig.DeathFX)((byte)val);
        }

        public void OnLabJumpPower(int val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.jumpPower = (CharacterConfig.JumpPower)((byte)val);
        }

        public void OnLabJumpFX(int val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.jumpFX = (CharacterConfig.JumpFX)((byte)val);
        }

        public void OnLabAttackStyle(int val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.attackStyle = (CharacterConfig.AttackStyle)((byte)val);
        }

        public void OnLabAttackFX(int val)
        {
            var character = (_blockData.block.configData as PowerupCharacter).character;
            character.Config.attackFX = (CharacterConfig.AttackFX)((byte)val);
        }

        #endregion

        #region CharacterConfigQuickSwap

        /// <summary>
        /// Replaces the power-up's character with a copy that has a new ID, then gives that copy
        /// the chosen config. The previously held character object is therefore no longer the one
        /// on the block.
        /// </summary>
        public void OnQuickSelect(CharacterConfig configData)
        {
            var charBeingModded = (_blockData.block.configData as PowerupCharacter).character;

            //Write over the right character and assign the config
            (_blockData.block.configData as PowerupCharacter).character = (Character)charBeingModded.CopyWithNewID();
            (_blockData.block.configData as PowerupCharacter).character.Config = configData;
        }

        #endregion
    }
}
