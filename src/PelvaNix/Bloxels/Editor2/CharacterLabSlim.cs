/*
 * Drives a compact character lab panel that shows an animated preview of a character's idle
 * animation and forwards slider and switch changes to a listener. It also offers preset
 * quick-select configurations. Initialize must run first, because it stores the listener every
 * handler calls and wires the buttons to it. Preview sprites come from SpriteProvider and are
 * handed back when the panel is destroyed. Quick-selects push a whole config into the UI and then
 * to the listener, while the single-value handlers forward only when the base class allows event
 * dispatch.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.EditorTools.CharacterTools;
using PelvaNix.UI;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
    public class CharacterLabSlim : CharacterLabOptionsPanel
    {
        [SerializeField]
        private UIInteractable _characterSelectButton;

        [SerializeField]
        private UIInteractable _characterEditButton;

        [SerializeField]
        private UISimpleSpriteAnimator _characterPreviewRenderer;

        /// <summary>
        /// Scratch buffer that receives each idle frame's raw texture data before a sprite is made
        /// from it; every frame overwrites it.
        /// </summary>
        [SerializeField]
        private ByteArray _frameBuffer;

        [Space]

        [SerializeField]
        private UIInteractable _jetpackQuickSelectButton;

        [SerializeField]
        private UIInteractable _fireballQuickSelectButton;

        [SerializeField]
        private UIInteractable _spellcasterQuickSelectButton;

        [SerializeField]
        private UIInteractable _jumboQuickSelectButton;

        [SerializeField]
        private UIInteractable _randomizerQuickSelectButton;

        #region Private Fields

        /// <summary>
        /// Sprites currently shown in the preview; OnDestroy returns them to SpriteProvider.
        /// </summary>
        Sprite[] _characterSprites;

        float _characterFps;

        ICharacterLabSlimListener _controller;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Stores the listener before building the preview and wiring buttons, since every handler
        /// and the button callbacks go through _controller.
        /// </summary>
        public void Initialize(ICharacterLabSlimListener listener, PelvaNix.Bloxels.DataStructures.Character character)
        {
            _controller = listener;

            UpdateCharacterPreview(character);

            _characterSelectButton.OnClick += _controller.OnCharacterSelectButtonClicked;
            // The edit button is wired to the same listener callback as the select button.
            _characterEditButton.OnClick += _controller.OnCharacterSelectButtonClicked;

            _jetpackQuickSelectButton.OnClick += QuickSelect_Jetpack;
            _fireballQuickSelectButton.OnClick += QuickSelect_Fireball;
            _spellcasterQuickSelectButton.OnClick += QuickSelect_Spellcaster;
            _jumboQuickSelectButton.OnClick += QuickSelect_Jumbo;
            _randomizerQuickSelectButton.OnClick += QuickSelect_Random;
        }

        /// <summary>
        /// Unhooks only the two listener callbacks; the null check covers a panel that was never
        /// initialized.
        /// </summary>
        private void OnDisable()
        {
            if (_controller != null)
            {
                _characterSelectButton.OnClick -= _controller.OnCharacterSelectButtonClicked;
                _characterEditButton.OnClick -= _controller.OnCharacterSelectButtonClicked;
            }
        }

        private void OnDestroy()
        {
            // Returns each preview sprite to SpriteProvider; a null or empty array means nothing
            // was spawned.
            if (_characterSprites!= null && _characterSprites.Length > 0)
            {
                foreach (var item in _characterSprites)
                {
                    SpriteProvider.Instance.DespawnFrame(item);
                }
            }
        }

        /// <summary>
        /// Rebuilds the sprite array from the character, then sets the frame rate before handing
        /// the new sprites to the animator.
        /// </summary>
        public void UpdateCharacterPreview(PelvaNix.Bloxels.DataStructures.Character character)
        {
            BuildSprites(character);
            _characterPreviewRenderer.SetFrameRate(_characterFps);
            _characterPreviewRenderer.SetSprites(_characterSprites);
        }

        /// <summary>
        /// Uses only the idle animation state. The sprite array matches its frame count, so zero
        /// frames produce an empty preview.
        /// </summary>
        private void BuildSprites(PelvaNix.Bloxels.DataStructures.Character character)
        {
            _characterFps = character[PelvaNix.Bloxels.DataStructures.Character.AnimationStates.Idle].FPS;

            _characterSprites = new Sprite[character[PelvaNix.Bloxels.DataStructures.Character.AnimationStates.Idle].Frames.Length];

            for (int i = 0; i < _characterSprites.Length; i++)
            {
                // Copies this frame's pixels into the shared buffer, which SpawnFrame then turns
                // into a sprite before the next frame overwrites it.
                character[PelvaNix.Bloxels.DataStructures.Character.AnimationStates.Idle].Frames[i].GetRawTextureData(_frameBuffer);
                _characterSprites[i] = SpriteProvider.Instance.SpawnFrame(_frameBuffer);
            }
        }

        #endregion Public Methods

        #region Slider/Switch Event Handlers

        /// <summary>
        /// _dispatchEvents comes from the base panel. When it is false, slider movement updates
        /// nothing outside this panel.
        /// </summary>
        protected override void HandleSpeed(float val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabSpeedAdjusted(Validate(val, (byte)2));
            }
        }

        protected override void HandleSize(float val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabSizeAdjusted(Validate(val, (byte)2));
            }
        }

        /// <summary>
        /// The float is cast to byte before validation against the health limits, which drops any
        /// fraction, so 4.7 becomes 4.
        /// </summary>
        protected override void HandleHealth(float val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabHealthAdjusted(Validate((byte)val, CharacterConfig.MIN_HEALTH, CharacterConfig.MAX_HEALTH));
            }
        }

        protected override void HandleDeathFX(int val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabDeathFX(Validate((byte)val, (byte)2));
            }
        }

        /// <summary>
        /// The radio states are updated outside the dispatch check, so the jump effect options
        /// follow the jump power even when no event is sent.
        /// </summary>
        protected override void HandleJumpPower(int val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabJumpPower(Validate((byte)val, (byte)2));
            }

            SetJumpFlyFXRadioStates((CharacterConfig.JumpPower)(byte)val);
        }

        protected override void HandleJumpFX(int val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabJumpFX(Validate((byte)val, (byte)2));
            }
        }

        protected override void HandleAttackStyle(int val)
        {
            if (_dispatchEvents)
            {
                // Passes 1 to Validate where the other switch handlers pass 2.
                _controller.OnLabAttackStyle(Validate((byte)val, (byte)1));
            }
        }

        protected override void HandleAttackFX(int val)
        {
            if (_dispatchEvents)
            {
                _controller.OnLabAttackFX(Validate((byte)val, (byte)2));
            }
        }

        #endregion Slider/Switch Event Handlers

        #region QuickSelect

        /// <summary>
        /// Each preset sets the panel's controls first and then sends the full config to the
        /// listener in one call.
        /// </summary>
        public void QuickSelect_Jetpack()
        {
            var config = new PelvaNix.Bloxels.DataStructures.CharacterConfig
            {
                health = 6,
                size = CharacterConfig.Size.Normal,
                speed = CharacterConfig.Speed.Speed1,
                deathFX = CharacterConfig.DeathFX.PurpleCloud,
                jumpPower = CharacterConfig.JumpPower.JetPack,
                jumpFX = CharacterConfig.JumpFX.Dust,
                attackStyle = CharacterConfig.AttackStyle.Stomp,
                attackFX = CharacterConfig.AttackFX.Fire
            };

            SetUIFromConfig(config);
            _controller.OnQuickSelect(config);
        }

        public void QuickSelect_Fireball()
        {
            var config = new PelvaNix.Bloxels.DataStructures.CharacterConfig
            {
                health = 4,
                size = CharacterConfig.Size.Normal,
                speed = CharacterConfig.Speed.Speed2,
                deathFX = CharacterConfig.DeathFX.Bye,
                jumpPower = CharacterConfig.JumpPower.Single,
                jumpFX = CharacterConfig.JumpFX.Dust,
                attackStyle = CharacterConfig.AttackStyle.Projectile,
                attackFX = CharacterConfig.AttackFX.Fire
            };

            SetUIFromConfig(config);
            _controller.OnQuickSelect(config);
        }

        public void QuickSelect_Spellcaster()
        {
            var config = new PelvaNix.Bloxels.DataStructures.CharacterConfig
            {
                health = 3,
                size = CharacterConfig.Size.Normal,
                speed = CharacterConfig.Speed.Speed1,
                deathFX = CharacterConfig.DeathFX.Magic,
                jumpPower = CharacterConfig.JumpPower.Double,
                jumpFX = CharacterConfig.JumpFX.Trail,
                attackStyle = CharacterConfig.AttackStyle.Projectile,
                attackFX = CharacterConfig.AttackFX.Magic
            };

            SetUIFromConfig(config);
            _controller.OnQuickSelect(config);
        }

        public void QuickSelect_Jumbo()
        {
            var config = new PelvaNix.Bloxels.DataStructures.CharacterConfig
            {
                health = 7,
                size = CharacterConfig.Size.Triple,
                speed = CharacterConfig.Speed.Speed2,
                deathFX = CharacterConfig.DeathFX.Bye,
                jumpPower = CharacterConfig.JumpPower.Double,
                jumpFX = CharacterConfig.JumpFX.Dust,
                attackStyle = CharacterConfig.AttackStyle.Stomp,
                attackFX = CharacterConfig.AttackFX.Fire
            };

            SetUIFromConfig(config);
            _controller.OnQuickSelect(config);
        }

        /// <summary>
        /// Takes a config from CharacterConfig.GetRandom and applies it the same way as the fixed
        /// presets.
        /// </summary>
        public void QuickSelect_Random()
        {
            var config = PelvaNix.Bloxels.DataStructures.CharacterConfig.GetRandom();
            SetUIFromConfig(config);
            _controller.OnQuickSelect(config);
        }

        #endregion QuickSelect
    }
}
