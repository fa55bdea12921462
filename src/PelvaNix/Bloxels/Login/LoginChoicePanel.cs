/*
 * Wires the five login-choice buttons to the listener's handlers in Init and unwires them in
 * OnDisable. The panel only routes clicks and leaves every decision to the listener.
 */
using PelvaNix;
using UnityEngine;

namespace PelvaNix.Bloxels.Login
{
	public sealed class LoginChoicePanel : MonoBehaviour
	{
		[SerializeField] private UIInteractable _dismissButton;
		[SerializeField] private UIInteractable _studentLoginButton;
		[SerializeField] private UIInteractable _educatorLoginButton;
		[SerializeField] private UIInteractable _personalLoginButton;
		[SerializeField] private UIInteractable _signupButton;
		
		private ILoginChoiceListener _controller;

		public void Init( ILoginChoiceListener listener )
		{
			_controller = listener;

			InitInteractions();
		}

		/// <summary>
		/// Handlers are added only here, so after OnDisable runs the buttons stay unwired until
		/// Init is called again.
		/// </summary>
		private void InitInteractions()
		{
			_dismissButton.OnClick += _controller.OnLoginChoicePanelDismiss;
			_studentLoginButton.OnClick += _controller.OnStudentLoginClicked;
			_educatorLoginButton.OnClick += _controller.OnEducatorLoginClicked;
			_personalLoginButton.OnClick += _controller.OnPersonalLoginClicked;
			_signupButton.OnClick += _controller.OnPanelSignUpClicked;
		}
		
		private void OnDisable()
		{
			_dismissButton.OnClick -= _controller.OnLoginChoicePanelDismiss;
			_studentLoginButton.OnClick -= _controller.OnStudentLoginClicked;
			_educatorLoginButton.OnClick -= _controller.OnEducatorLoginClicked;
			_personalLoginButton.OnClick -= _controller.OnPersonalLoginClicked;
			_signupButton.OnClick -= _controller.OnPanelSignUpClicked;
		}
	}
}
