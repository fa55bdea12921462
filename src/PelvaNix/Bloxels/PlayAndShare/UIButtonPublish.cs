/*
 * Forwards clicks on its UIInteractable to the sidebar listener's OnShareGameClicked. The listener
 * comes from Init and is called without a null check, so Init has to run before the button can be
 * clicked.
 */
using PelvaNix.Utilities.Time;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(UIInteractable))]
    public class UIButtonPublish : MonoBehaviour
    {
        [SerializeField] private ISidebarListener _controller;
        [SerializeField] private UIInteractable _interactable;

        public void Init(ISidebarListener listener)
        {
            _controller = listener;
        }

        void OnEnable()
        {
            _interactable.OnClick += HandleClick;
        }

        void OnDisable()
        {
            _interactable.OnClick -= HandleClick;
        }

        private void HandleClick()
        {
            _controller.OnShareGameClicked();
        }
    }
}
