/*
 * Forwards clicks on its UIInteractable to the header listener's OnNavButtonClicked. Init must set
 * the listener before the first click, because HandleClick calls it without a check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(UIInteractable))]
    public class UIButtonNav : MonoBehaviour
    {
        [SerializeField] private UIInteractable _interactable;

        private IHeaderListener _controller;

        public void Init(IHeaderListener listener)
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
            _controller.OnNavButtonClicked();
        }
    }
}
