/*
 * Avatar choice tile: clicking one shows its outline, hides the outline of the previous pick and
 * sends its image and first frame to the user menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    public sealed class SelectableAvatar : MonoBehaviour, IPointerClickHandler
    {

        [SerializeField] private Image _outline;
        [SerializeField] private UIDecoration _display;

        /// <summary>
        /// Static, so all tiles share a single record of which outline is shown.
        /// </summary>
        public static Image CurrentSelectionOutline;

        public void OnPointerClick(PointerEventData eventData)
        {
            HandlePointerEvent();
        }

        public void SetAvatar(Decoration decoration)
        {
            _display.Initialize(decoration, false);
        }

        private void HandlePointerEvent()
        {
            Select();
        }
        private void Select()
        {
            if (CurrentSelectionOutline != null)
            {
                CurrentSelectionOutline.enabled = false;
            }
            _outline.enabled = true;
            CurrentSelectionOutline = _outline;

            // Assumes the decoration has at least one frame.
            SingletonComponent<EduUserMenu>.Instance.UpdateAvatar(_display.DisplayImage, _display.DataModel.Frames[0]);
        }
    }
}
