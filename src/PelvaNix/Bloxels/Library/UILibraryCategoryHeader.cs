/*
 * Radio-button header that links button choices to library categories. Choosing button index i
 * switches the controller to category i + 1, and UpdateButtonColors maps back with category - 1
 * without raising the choice event. Initialize must run before any choice is made, since
 * SwitchCategory calls the stored controller.
 */
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.Library
{
    public sealed class UILibraryCategoryHeader : MonoBehaviour
    {
        [SerializeField]
        private RadioButtonController _buttonController = null;
        
        private LibraryController _library = null;

        public void Initialize(LibraryController controller)
        {
            _library = controller;
            _buttonController.Initialize();
        }
        
        /// <summary>
        /// Subscribing only while enabled means a disabled header never switches categories.
        /// </summary>
        private void OnEnable()
        {
            _buttonController.OnChoiceSelected += SwitchCategory;
        }

        private void OnDisable()
        {
            _buttonController.OnChoiceSelected -= SwitchCategory;
        }

        private void SwitchCategory(int index)
        {
            // Button 0 maps to category value 1, so the category with value 0 has no button.
            _library.SwitchCategory((LibraryController.Category)(index + 1));
        }
        
        /// <summary>
        /// Used to reflect current <see cref="LibraryController.Category"/> externally when <see cref="Category"/> is updated.
        /// </summary>
        public void UpdateButtonColors(LibraryController.Category category)
        {
            // Uses the silent setter so that reflecting an outside change does not trigger
            // SwitchCategory again.
            _buttonController.SetActiveButtonWithoutEvent((int)(category - 1));
        }
    }
}
