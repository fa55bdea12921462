/*
 * TextMeshPro dropdown that sets an engine icon on each list item as it is built. It reads the
 * engine type from the matching option and uses it as an index into EngineIcons.
 */
using PelvaNix.Bloxels.DataStructures;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    public sealed class UIAssetPackDropdown : TMP_Dropdown
    {
        [SerializeField]
        private Sprite[] EngineIcons = null;

        private int _currentCreatedIndex = 0;

        protected override DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            var item = base.CreateItem(itemTemplate);
            // Requires CreateItem to run once per option, in order, and every option to be a
            // UIAssetPackDropdownOption; the engine type's integer value must be a valid index
            // into EngineIcons.
            var option = (UIAssetPackDropdownOption)options[_currentCreatedIndex++];
            item.GetComponentInChildren<UIEngineTypeIcon>().SetIcon(EngineIcons[(int)option.engineType]);
            return item;
        }

        protected override void DestroyDropdownList(GameObject dropdownList)
        {
            base.DestroyDropdownList(dropdownList);
            // Resets the counter so the next time the list opens it starts again from option 0.
            _currentCreatedIndex = 0;
        }
    }
}
