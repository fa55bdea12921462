/*
 * Opens the configuration popup that matches a block and sets the character lab header text. The
 * popup is chosen from one of two serialized lookups, by the block's color or by its trigger type.
 * Each Try method returns false without opening anything when the block has nothing to configure.
 * Otherwise it fetches the popup component from the mapped GameObject and shows it with the editor
 * state, transition data, transition listener and save callback.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using RotaryHeart.Lib.SerializableDictionary;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PelvaNix.Bloxels.Editor2
{
    [Serializable]
    public sealed class GameEditorPopupController
    {
        [Serializable]
        public class BlockColorToGameObjectDictionary : SerializableDictionaryBase<BlockColor, GameObject> { }

        [Serializable]
        public class TriggerTypeToGameObjectDictionary : SerializableDictionaryBase<TriggerData.TriggerType, GameObject> { }

        [SerializeField] private BlockColorToGameObjectDictionary _popupLookup = default;
        [SerializeField] private TriggerTypeToGameObjectDictionary _triggerPopups = default;

        [SerializeField]
        private TMP_Text _characterLabHeaderText = default;

        private const string _HERO_HEADER = "Hero Settings";
        private const string _ENEMY_HEADER = "Enemy Settings";

        public void SetCharacterLabHeaderText(bool characterIsHero)
        {
            _characterLabHeaderText.text = characterIsHero ? _HERO_HEADER : _ENEMY_HEADER;
        }

        /// <summary>
        /// Composition not implementation
        /// </summary>
        /// <param name="gameEditorState"></param>
        /// <param name="transitionData"></param>
        /// <param name="transitionListener"></param>
        /// <param name="saveCallback"></param>
        public bool TryOpenPopupForBlock(
            GameEditorController.State gameEditorState,
            ConfigPopupTransitionData transitionData,
            ITransitionListener transitionListener,
            Action saveCallback)
        {
            // Blocks that are not configurable are left alone, and the caller learns this from the
            // false result.
            if (!transitionData.block.IsConfigurable) { return false; }
            // blockColor is cast to BlockColor to key the lookup, so each configurable color needs
            // an entry.
            var popupObj = _popupLookup[(BlockColor)transitionData.block.blockColor];
            IConfigPopup popup = null;
            popupObj.GetComponentForced(ref popup);
            popup.Show(gameEditorState, transitionData, transitionListener, saveCallback);
            return true;
        }

        public bool TryOpenPopupForTrigger(
            GameEditorController.State state,
            ConfigPopupTransitionData data,
            ITransitionListener transition,
            Action callback)
        {
            // Trigger popups are keyed by trigger type, and a block without trigger data yields
            // false.
            if (data.block.triggerData == null) { return false; }
            var popupObj = _triggerPopups[data.block.triggerData.triggerType];
            IConfigPopup popup = null;
            popupObj.GetComponentForced(ref popup);
            popup.Show(state, data, transition, callback);
            return true;
        }
    }
}
