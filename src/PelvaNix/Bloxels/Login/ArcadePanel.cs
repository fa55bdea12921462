/*
 * Connects the arcade panel's controls to a listener. The dismiss button and the tap overlay both
 * dismiss the panel, and the sign-up and arcade buttons forward their clicks. Init adds the
 * handlers and OnDisable removes them.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Login
{
    public class ArcadePanel : MonoBehaviour
    {
        [SerializeField] private UITapOverlay _tapOverlay = default;
        [SerializeField] private UIInteractable _dismissButton = default;

        [Space, Header("Buttons")]
        [SerializeField] private UIInteractable _arcadeButton = default;
        [SerializeField] private UIInteractable _signUpButton = default;

        private IArcadePanelListener _controller;

        public void Init(IArcadePanelListener listener)
        {
            _controller = listener;
            InitInteractions();
        }

        private void InitInteractions()
        {
            // The handlers are the listener's own methods, and OnDisable reads _controller to
            // remove them. Init must therefore run before the panel is first disabled.
            _dismissButton.OnClick += _controller.OnArcadePanelDismiss;
            _tapOverlay.OnClick += _controller.OnArcadePanelDismiss;
            _signUpButton.OnClick += _controller.OnPanelSignUpClicked;
            _arcadeButton.OnClick += _controller.OnArcadeButtonClicked;
        }

        private void OnDisable()
        {
            _dismissButton.OnClick -= _controller.OnArcadePanelDismiss;
            _tapOverlay.OnClick -= _controller.OnArcadePanelDismiss;
            _signUpButton.OnClick -= _controller.OnPanelSignUpClicked;
            _arcadeButton.OnClick -= _controller.OnArcadeButtonClicked;
        }
    }
}
