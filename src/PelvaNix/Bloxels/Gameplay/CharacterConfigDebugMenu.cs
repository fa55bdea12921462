/*
 * Shows a single menu that edits a character's config. CreateInstance replaces any menu that is
 * already open, and Initialize or InitializeForEditor then picks the Character to edit and builds
 * one slider row for each config field. Each row writes straight into _character.Config. Saving
 * from gameplay passes the character back to the entity, turns gameplay updates back on and closes
 * the menu. The editor save only closes it.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class CharacterConfigDebugMenu : MonoBehaviour
    {
        public static CharacterConfigDebugMenu Instance { get; private set; }
        public static CharacterConfigDebugMenu CreateInstance(GameObject prefab)
        {
            // The old menu is destroyed first, which also runs its destroy callback.
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
                Instance = null;
            }
            
            Instance = Instantiate(prefab).GetComponent<CharacterConfigDebugMenu>();
            return Instance;
        }
        
        [SerializeField]
        private GameObject _attributeContainerPrefab;
        [SerializeField]
        private Transform _attributesContainer;
        [SerializeField]
        private Button _buttonSave;

        private CharacterEntity _entity;
        private Character _character;
        private Action _destroyCallBack;

        /// <summary>
        /// Runs on any destruction, whether by replacement in CreateInstance or by either save
        /// handler, so the opener can restore its own state.
        /// </summary>
        private void OnDestroy()
        {
            _destroyCallBack?.Invoke();
        }

        public void Initialize(CharacterEntity entity, Action destroyCallback = null)
        {
            _destroyCallBack = destroyCallback;
            
            _entity = entity;
            var asset = entity.GetAssetClone();
            // The asset is used as a Character if it is one; a Decoration is wrapped in a new
            // Character. The sliders edit this object, and the entity receives it only through
            // Initialize on Save.
            _character = asset is Character ? asset as Character : new Character(asset as Decoration);
            
            // Gameplay updates stay off while the menu is open, and only HandleSaveButtonClick
            // turns them back on.
            UpdateManager.Instance.DisableGameplayGroup();

            InitializeSliders(_character.Config);
            // This runs after the rows are created, so the button sits after them if it shares
            // their parent.
            _buttonSave.transform.SetAsLastSibling();
            _buttonSave.onClick.AddListener(HandleSaveButtonClick);
        }

        /// <summary>
        /// Edits the given character directly, with no entity; gameplay updates are left alone and
        /// Save only closes the menu.
        /// </summary>
        public void InitializeForEditor(Character character, Action destroyCallback = null)
        {
            _entity = null;
            _destroyCallBack = destroyCallback;
            _character = character;
            
            InitializeSliders(_character.Config);
            _buttonSave.transform.SetAsLastSibling();
            _buttonSave.onClick.AddListener(HandleSaveButtonClickEditor);
        }
        
        
        
        /// <summary>
        /// Each lambda captures config, so moving a slider writes into this same CharacterConfig.
        /// Enum fields pass through byte both ways: (byte)config.speed gives the start value, and
        /// the callback turns the float into a byte and then into the enum, so slider 2 becomes
        /// (Speed)2. The ranges are fixed here: health 1 to 10, attack style 0 to 1, and every
        /// other field 0 to 2.
        /// </summary>
        private void InitializeSliders(CharacterConfig config)
        {
            var attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize("health", 1, 10,
                config.health, (value) =>
                {
                    config.health = (byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.Speed>("speed", 0, 2,
                (byte)config.speed, (value) =>
                {
                    config.speed = (CharacterConfig.Speed)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.Size>("size", 0, 2,
                (byte)config.size, (value) =>
                {
                    config.size = (CharacterConfig.Size)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.JumpPower>("jump", 0, 2,
                (byte)config.jumpPower, (value) =>
                {
                    config.jumpPower = (CharacterConfig.JumpPower)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.JumpFX>("jump FX", 0, 2,
                (byte)config.jumpFX, (value) =>
                {
                    config.jumpFX = (CharacterConfig.JumpFX)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.DeathFX>("death FX", 0, 2,
                (byte)config.deathFX, (value) =>
                {
                    config.deathFX = (CharacterConfig.DeathFX)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.AttackStyle>("attack", 0, 1,
                (byte)config.attackStyle, (value) =>
                {
                    config.attackStyle = (CharacterConfig.AttackStyle)(byte) value;
                });
            
            attribute = CharacterConfigDebugAttributeContainer.Create(_attributeContainerPrefab, _attributesContainer);
            attribute.Initialize<CharacterConfig.AttackFX>("attack FX", 0, 2,
                (byte)config.attackFX, (value) =>
                {
                    config.attackFX = (CharacterConfig.AttackFX)(byte) value;
                });
        }

        private void HandleSaveButtonClick()
        {
            _entity.Initialize(_character);
            UpdateManager.Instance.EnableGameplayGroup();
            // Destroy takes effect only at the end of the frame, so Instance is cleared now so
            // that the next click can open a menu at once.
            Destroy(gameObject);
            Instance = null;
        }

        private void HandleSaveButtonClickEditor()
        {
            Destroy(gameObject);
            Instance = null;
        }
    }
}
