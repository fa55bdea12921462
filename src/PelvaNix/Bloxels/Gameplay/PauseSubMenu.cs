/*
 * A confirmation panel opened from PauseMenu. Show activates it, covers the other pause buttons
 * and registers it as the active submenu. Cancel hides it and uncovers the buttons, while OK
 * raises OnConfirm for whatever listeners PauseMenu has attached.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class PauseSubMenu : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before Show or Hide runs, since both call into it.
        /// </summary>
        [HideInInspector] public PauseMenu controller;
        [SerializeField] Button _cancelButton;
        [SerializeField] Button _okButton;
        [SerializeField] GameObject buttonCover;
        /// <summary>
        /// Created once and never replaced; PauseMenu adds and removes its listeners on enable and
        /// disable.
        /// </summary>
        public readonly UnityEvent OnConfirm = new UnityEvent();

		void Awake()
        {
            _cancelButton.onClick.AddListener(Hide);
            _okButton?.onClick.AddListener(Confirm);
        }

        void OnDestroy()
        {
            _okButton?.onClick.RemoveListener(Confirm);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            controller.ApplyButtonCovers(buttonCover);
            controller.activeSubMenu = this;
        }

        /// <summary>
        /// Does not clear controller.activeSubMenu; PauseMenu.CloseActiveSubMenu does that.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            controller.ShowAllButtons();
        }

        void Confirm()
        {
            OnConfirm?.Invoke();
        }

    }
}
