/*
 * Edits a collectible block as either a coin or a key: a null configData on the block means coin,
 * and a SpecialCollectibleConfig holding an item id means key. The mode radio controller calls
 * SetConfigChoice and the key radio controller calls SetKeyChoice. Both write the block's
 * configData first and then rebuild the panels and button states from it through
 * InitializeFromCurrentBlockData. The save callback runs when the hide completes.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class ConfigPopupCollectible : ConfigPopupBase
    {
        #region Fields

        /// <summary>
        /// Key item ids in radio-button order: the key controller's button index is the position in
        /// this array, so index 2 selects "KeyC".
        /// </summary>
        private readonly string[] KeyOptions = new string[] { "KeyA", "KeyB", "KeyC", "KeyD" };
        [Header("Coin"), Space]
        [SerializeField] RectTransform _coinContainer;
        [Header("Keys"), Space]
        [SerializeField] RectTransform _keyContainer;
        [SerializeField] TMP_Text _mainSettingsLabel;
        [SerializeField] RadioButtonController _keyChoiceRadioButtonController;
        [SerializeField] RadioButtonController _modeRadioButtonController;//sets coin or key

        const string COIN_LABEL = "COIN";
        const string KEY_LABEL = "KEY";
        const string DEFAULT_KEY_ID = "KeyA";

        #endregion

        #region Abstract Overrides

        protected override void SubscribeUI()
        {
            base.SubscribeUI();

            _modeRadioButtonController.OnChoiceSelected += SetConfigChoice;
            _keyChoiceRadioButtonController.OnChoiceSelected += SetKeyChoice;
        }

        protected override void UnsubscribeUI()
        {
            base.UnsubscribeUI();

            _modeRadioButtonController.OnChoiceSelected -= SetConfigChoice;
            _keyChoiceRadioButtonController.OnChoiceSelected -= SetKeyChoice;
        }

        protected override void InitializeFromCurrentBlockData()
        {
            // Any non-null config is treated as a key, and InitializeForKey expects it to be a
            // SpecialCollectibleConfig.
            if (_blockData.block.configData != null)
            {
                InitializeForKey();
            }
            else
            {
                InitializeForCoin();
            }
        }

        #endregion

        #region Initialize From Config Type

        void InitializeForCoin()
        {
            _coinContainer.gameObject.SetActive(true);
            _keyContainer.gameObject.SetActive(false);

            _mainSettingsLabel.SetText(COIN_LABEL);

            //select coin button
            _modeRadioButtonController.SetActiveButtonWithoutEvent((int)SpecialCollectibleConfig.Choice.Coin);

            //deselect all key buttons
            _keyChoiceRadioButtonController.DeselectAllButtons();
        }

        void InitializeForKey()
        {
            _coinContainer.gameObject.SetActive(false);
            _keyContainer.gameObject.SetActive(true);

            _mainSettingsLabel.SetText(KEY_LABEL);

            //select key button
            _modeRadioButtonController.SetActiveButtonWithoutEvent((int)SpecialCollectibleConfig.Choice.Key);

            //select the correct choice in the key radio button controller
            var configData = _blockData.block.configData as SpecialCollectibleConfig;
            // An ItemID that is not in KeyOptions makes Array.IndexOf return -1, and that -1 is
            // passed on unchanged.
            int choiceIndex = Array.IndexOf(KeyOptions, configData.ItemID);
            _keyChoiceRadioButtonController.SetActiveButtonWithoutEvent(choiceIndex);
        }

        #endregion

        #region UI Events  
        
        /// <summary>
        /// Coin drops the config. Key creates a "KeyA" config only when none exists, so a key
        /// already chosen survives re-selecting Key. An index outside the Choice values throws
        /// before the UI is refreshed.
        /// </summary>
        void SetConfigChoice(int choiceIndex)
        {
            switch ((SpecialCollectibleConfig.Choice)choiceIndex)
            {
                case SpecialCollectibleConfig.Choice.Coin:
                    _blockData.block.configData = null;
                    break;

                case SpecialCollectibleConfig.Choice.Key:

                    if (_blockData.block.configData == null)
                    {
                        _blockData.block.configData = new SpecialCollectibleConfig(DEFAULT_KEY_ID);
                    }
                    break;

                default:
                    throw new System.ArgumentException($"Index doesn't correspond to a valid config choice: {choiceIndex}");
            }

            // Rebuilds the panels and button states from the config just written, so the UI
            // follows the block's data rather than the clicked button. A selection call here that
            // raised OnChoiceSelected would re-enter this method.
            InitializeFromCurrentBlockData();
        }

        /// <summary>
        /// Writes a fresh config for the chosen key; for example, index 1 gives "KeyB". An index
        /// outside 0–3 throws on the array read. SetConfigChoice with Key then keeps this config,
        /// since it is non-null, and refreshes the UI.
        /// </summary>
        void SetKeyChoice(int choiceIndex)
        {
            var itemId = KeyOptions[choiceIndex];
            _blockData.block.configData = new SpecialCollectibleConfig(itemId);
            SetConfigChoice((int)SpecialCollectibleConfig.Choice.Key);//ensure we bootstrap the config and maintain key state
        }

        #endregion

        protected override void HandleHideComplete()
        {
            // Saving runs before the base class finishes its hide handling.
            _saveCallback?.Invoke();
            base.HandleHideComplete();
        }
    }
}
