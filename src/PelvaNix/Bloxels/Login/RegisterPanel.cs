/*
 * Runs the registration form. Init stores the listener and activation code, hides the success
 * view, dims and locks the submit button, wires each field's text changes to the listener and
 * focuses the email field. TryContinue unlocks the submit button only when every field passes its
 * checks. Pressing submit sends the username, email, password and activation code to the listener.
 * Server errors come back through HandleServerError, which logs them by type and marks every field
 * in the error colour.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class RegisterPanel : MonoBehaviour
	{
		[SerializeField] private UITapOverlay _tapOverlay;
		[SerializeField] private UIInteractable _dismissButton;
		[SerializeField] private UIInteractable _backButton;
		
		[SerializeField] private TMP_InputField _emailField;
		[SerializeField] private TMP_InputField _usernameField;
		[SerializeField] private TMP_InputField _passwordField;
		[SerializeField] private TMP_InputField _passwordFieldAgain;

		[SerializeField] private UIInteractable _button;
		[SerializeField] private CanvasGroup _buttonGroup;
		
		[SerializeField] private Image _emailOutline;
		[SerializeField] private Image _usernameOutline;
		[SerializeField] private Image _passwordOutline;
		[SerializeField] private Image _passwordAgainOutline;
		[SerializeField] private TextMeshProUGUI _errorMessage;
		[SerializeField] private Color _normalColor;
		[SerializeField] private Color _errorColor;
		
		[SerializeField] private GameObject _successContainer;
		
		private IRegisterPanelListener _controller;
		/// <summary>
		/// Kept from Init and passed unchanged with each submit.
		/// </summary>
		public string ActivationCode { get; private set; }

		public void Init( IRegisterPanelListener listener, string activationCode )
		{
			_controller = listener;
			ActivationCode = activationCode;
			
			_successContainer.SetActive(false);
			// Starts in the same dimmed, locked state that TryContinue falls back to, so nothing
			// can be submitted before the fields are checked.
			FadeSubmitButton(0.2f, false);
			
			InitInteractions();
			ResetError();
			
			_emailField.ActivateInputField();
			_emailField.Select();
		}
		
		private void InitInteractions()
		{
			_emailField.onValueChanged.AddListener(_controller.OnRegisterEmailInput);
			_usernameField.onValueChanged.AddListener(_controller.OnRegisterUsernameInput);
			_passwordField.onValueChanged.AddListener(_controller.OnRegisterPasswordInput);
			_passwordFieldAgain.onValueChanged.AddListener(_controller.OnRegisterPasswordInputAgain);
			
			_button.OnClick += HandleNextButtonPressed;
			_dismissButton.OnClick += _controller.OnRegisterDismissClicked;
			_backButton.OnClick += _controller.OnRegisterBackClicked;
		}

		private void OnDisable()
		{
			_emailField.onValueChanged.RemoveListener(_controller.OnRegisterEmailInput);
			_usernameField.onValueChanged.RemoveListener(_controller.OnRegisterUsernameInput);
			_passwordField.onValueChanged.RemoveListener(_controller.OnRegisterPasswordInput);
			_passwordFieldAgain.onValueChanged.RemoveListener(_controller.OnRegisterPasswordInputAgain);
			
			_button.OnClick -= HandleNextButtonPressed;
			_dismissButton.OnClick -= _controller.OnRegisterDismissClicked;
			_backButton.OnClick -= _controller.OnRegisterBackClicked;
		}
		
		private void HandleNextButtonPressed()
		{
			// Passwords are checked again at submit time. A mismatch relocks the button and flags
			// only the two password fields, leaving email and username as they were.
			if( _passwordField.text != _passwordFieldAgain.text )
			{
				FadeSubmitButton(0.2f, false);
				PasswordMismatch();
				return;
			}
			_controller.OnRegisterSubmit(_usernameField.text, _emailField.text, _passwordField.text, ActivationCode);
		}
		
		public void FadeSubmitButton( float alpha, bool isReadyForInput )
		{
			// The fade lasts 0.2 s, and the raycast and interactable flags change only when it
			// completes. A button fading in therefore stays unclickable until the fade ends, and a
			// button fading out stays clickable for that time.
			_buttonGroup.DOFade( alpha, 0.2f ).OnComplete( () =>
			{
				_buttonGroup.blocksRaycasts = isReadyForInput;
				_buttonGroup.interactable = isReadyForInput;
			} );
		}
		
		public void TryContinue()
		{
			if( _emailField.text.Contains( "@" ) && _emailField.text.Contains( "." ) && _emailField.text.Length > 0 &&
			    _usernameField.text.Length > 0 && _passwordField.text.Length > 0 && _passwordFieldAgain.text.Length > 0
			    && _passwordField.text == _passwordFieldAgain.text)
			{
				// Clears outlines and messages left over from an earlier failed attempt once the
				// form is valid.
				ResetError();
				
				FadeSubmitButton( 1.0f, true );
			}
			else
			{
				FadeSubmitButton(0.2f, false);
			}
		}
		
		public void PasswordMismatch()
		{
			_passwordOutline.color = _errorColor;
			_passwordAgainOutline.color = _errorColor;
			_errorMessage.SetText("Passwords do not match");
		}

		public void DisplayError( string error )
		{
			_emailOutline.color = _errorColor;
			_usernameOutline.color = _errorColor;
			_passwordOutline.color = _errorColor;
			_passwordAgainOutline.color = _errorColor;
			_errorMessage.SetText( error );
		}

		public void ResetError()
		{
			_emailOutline.color = _normalColor;
			_usernameOutline.color = _normalColor;
			_passwordOutline.color = _normalColor;
			_passwordAgainOutline.color = _normalColor;
			_errorMessage.SetText( string.Empty );
		}

		public void ShowSuccess(bool shouldShow)
		{
			_successContainer.SetActive( shouldShow );
		}
		
		public void HandleServerError( ServerError error )
		{
			string type = error.error.type;
			string message = error.message;
        
			// The type only chooses the log level and log text. Every branch then shows the
			// server's message unchanged.
			switch ( type )
			{
				case "NetworkUnreachable":
					Debug.Log( "Network not reachable with message " + message );
					break;
				case "AuthenticationErrorGuest":
					Debug.Log( "Invalid creds with message " + message );
					break;
				case "ValidationError":
					Debug.LogError( "Validation Error with message : " + message );
					break;
				case "AuthenticationError":
					Debug.LogError( "Not authenticated with message: " + message );
					break;
				case "AccountOutOfDateError":
					Debug.LogError( "Your account is out of date with message: " + message );
					break;
				case "AccountLockedError":
					Debug.LogError( "Your account has been locked with message: " + message );
					break;
				case "NotFoundError":
					Debug.LogError( "User not found with message: " + message );
					break;
				case "MissingFieldError":
					Debug.LogError( "Missed something on the login form with message: " + message );
					break;
				default:
					Debug.LogError( "Unexpected error: " + message );
					break;
			}

			DisplayError(message);
		}
	}
}
