/*
 * Dropdown option that adds an engine type to the text and sprite, which UIAssetPackDropdown reads
 * to pick each item's icon.
 */
using PelvaNix.Bloxels.DataStructures;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    public sealed class UIAssetPackDropdownOption : TMP_Dropdown.OptionData
    {
        public GameObject dropdownItem = null;
        public GameSettings.Type engineType = default;

        public UIAssetPackDropdownOption(string text, Sprite sprite, GameSettings.Type engineType) : base(text, sprite)
        {
            this.engineType = engineType;
        }
    }
}
