/*
 * Drives the email and password login form: it forwards field edits, button clicks and the Enter
 * key to an IEmailPasswordLoginListener and shows the results it is given. Init must run first,
 * because it stores the listener and subscribes every handler that OnDisable later removes.
 * TryAnswer keeps the submit button and the Enter shortcut in step through _isReadyForInput.
 * HandleServerError turns a ServerError into a retry through the listener, an on-screen message,
 * or both.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class EmailLoginPanel : MonoBehaviour
	{
		public bool IsEducator { get; private set; }

		[SerializeField] private UIInteractable _dismissButton = default;
		[SerializeField] private UIInteractable _backButton = default;
		[SerializeField] private TextMeshProUGUI _title = default;
		[SerializeField] private TMP_InputField _emailField = default;
		[SerializeField] private TMP_InputField _passwordField = default;
		[SerializeField] private UIInteractable _button = default;
		[SerializeField] private CanvasGroup _buttonGroup = default;
		[SerializeField] private UIInteractable _signupButton = default;
		[SerializeField] private UIInteractable _forgotPasswordButton = default;
		[SerializeField] private Image _emailOutline = default;
		[SerializeField] private Image _passwordOutline = default;
		[SerializeField] private TextMeshProUGUI _errorMessage = default;
		[SerializeField] private Color _normalColor = default;
		[SerializeField] private Color _errorColor = default;

		private IEmailPasswordLoginListener _controller = default;
		/// <summary>
		/// Set only by TryAnswer; it controls both the submit button's interactivity and the Enter
		/// key in Update.
		/// </summary>
		private bool _isReadyForInput = false;

		public void Init(
			IEmailPasswordLoginListener listener,
			bool isEducator)
		{
			_controller = listener;
			IsEducator = isEducator;

			// The button starts faded to 0.2 and, with _isReadyForInput still false on a first
			// Init, not clickable.
			FadeSubmitButton(0.2f, _isReadyForInput);
			InitInteractions();
			ResetError();

			_title.SetText(isEducator ? "Educator Login" : "Personal Login");
			// Prefills the last email kept in PrefsManager without firing onValueChanged, so Init
			// does not trigger the listener's email callback.
			_emailField.SetTextWithoutNotify(PrefsManager.LastKnownEmail);
			_emailField.ActivateInputField();
			_emailField.Select();
		}

		private void Update()
		{
			if (_isReadyForInput)
			{
				// Both the main Return key and the keypad Enter submit, using the same handler as
				// the button.
				if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
				{
					HandleNextButtonPressed();
				}
			}
		}

		public void PopulateEmail(string email)
		{
			_emailField.text = email;
		}

		#region Event/Interact Handlers

		private void InitInteractions()
		{
			_emailField.onValueChanged.AddListener(_controller.OnEmailInputComplete);
			_passwordField.onValueChanged.AddListener(_controller.OnPasswordInputComplete);
			_signupButton.OnClick += _controller.OnPanelSignUpClicked;
			_button.OnClick += HandleNextButtonPressed;
			_dismissButton.OnClick += _controller.OnEmailLoginDismissClicked;
			_backButton.OnClick += _controller.OnEmailLoginBackClicked;
			_forgotPasswordButton.OnClick += HandleForgotPassword;
		}

		private void OnDisable()
		{
			_emailField.onValueChanged.RemoveListener(_controller.OnEmailInputComplete);
			_passwordField.onValueChanged.RemoveListener(_controller.OnPasswordInputComplete);
			_signupButton.OnClick -= _controller.OnPanelSignUpClicked;
			_button.OnClick -= HandleNextButtonPressed;
			_dismissButton.OnClick -= _controller.OnEmailLoginDismissClicked;
			_backButton.OnClick -= _controller.OnEmailLoginBackClicked;
			_forgotPasswordButton.OnClick -= HandleForgotPassword;
		}

		private void HandleForgotPassword()
		{
			_controller.OnForgotPasswordClicked(IsEducator);
		}

		private void HandleNextButtonPressed()
		{
			_controller.OnEmailLoginSubmit(_emailField.text, _passwordField.text);
		}

		#endregion

		#region Button State

		/// <summary>
		/// Alpha changes over 0.2 seconds, but clickability and raycast blocking only switch once
		/// the fade completes, so the button keeps its old state during the fade.
		/// </summary>
		public void FadeSubmitButton(float alpha, bool isReadyForInput)
		{
			_buttonGroup.DOFade(alpha, 0.2f).OnComplete(() =>
			{
				_buttonGroup.blocksRaycasts = isReadyForInput;
				_buttonGroup.interactable = isReadyForInput;
			});
		}

		public void TryAnswer()
		{
			if (_emailField.text.Contains("@") && _emailField.text.Contains(".") && _emailField.text.Length > 0 && _passwordField.text.Length > 0)
			{
				_isReadyForInput = true;
				ResetError();
				FadeSubmitButton(1, _isReadyForInput);
			}
			else
			{
				_isReadyForInput = false;
				FadeSubmitButton(0.2f, _isReadyForInput);
			}
		}

		#endregion

		#region Errors

		/// <summary>
		/// Marks both field outlines with _errorColor and shows the text; ResetError restores
		/// _normalColor and clears the text.
		/// </summary>
		public void DisplayError(string error)
		{
			_emailOutline.color = _errorColor;
			_passwordOutline.color = _errorColor;
			_errorMessage.SetText(error);
		}

		public void ResetError()
		{
			_emailOutline.color = _normalColor;
			_passwordOutline.color = _normalColor;
			_errorMessage.SetText(string.Empty);
		}

		/// <summary>
		/// Every branch ends in DisplayError, so the server's message is shown even when a retry
		/// has been started. Only ValidationError replaces that message with a fixed text.
		/// </summary>
		public void HandleServerError(ServerError error)
		{
			string errorKey = error.error.type;
			string errorMessage = error.message;
			switch (errorKey)
			{
				// With no network, the entered credentials are handed to the listener's guest
				// login.
				case ("NetworkUnreachable"):
					Debug.Log("Network not reachable with message " + errorMessage);
					_controller.TryGuestLogin(_emailField.text, _passwordField.text);
					break;
				// A guest credential failure asks the listener to reconnect to the web service and
				// log in again with the entered values.
				case ("AuthenticationErrorGuest"):
					Debug.Log("Invalid creds with message " + errorMessage);
					_controller.TryReconnectingToWebAndLogin(_emailField.text, _passwordField.text);
					break;
				case ("ValidationError"):
					// This means something was wrong with the pin we sent. Most likely means
					// the pin was non-numeric or not the right size.
					Debug.LogError("Validation Error with message : " + errorMessage);
					errorMessage = "Invalid Pin";
					break;
				case ("AuthenticationError"):
					/* 
					 * This means we're not authenticated at all. Most likely means the token
					 * that we're using has expired, and we might be stuck. Going to offline
					 * mode without reauthing to the server and getting a new token
					 * will be impossible
					 */
					Debug.LogError("Not authenticated with message: " + errorMessage);
					break;
				case ("AccountOutOfDateError"):
					Debug.LogError("Your account is out of date with message: " + errorMessage);
					break;
				case ("AccountLockedError"):
					Debug.LogError("Your account has been locked with message: " + errorMessage);
					break;
				case ("NotFoundError"):
					Debug.LogError("User not found with message: " + errorMessage);
					break;
				case ("MissingFieldError"):
					Debug.LogError("Missed something on the login form with message: " + errorMessage);
					break;
				default:
					Debug.LogError("Unexpected error: " + errorMessage);
					break;
			}
			DisplayError(errorMessage);
		}

		#endregion
	}
}
