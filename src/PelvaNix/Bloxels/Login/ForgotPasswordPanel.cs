/*
 * Runs the forgot-password form: edits to its single email field and its submit, dismiss and back
 * actions go to an IForgotPasswordPanelListener. A success view replaces the input view once
 * SetSuccessText is called. Init resets the panel to a faded button, no error and the input view,
 * then subscribes the handlers that OnDisable removes. TryAnswer, SetSuccessText and
 * HandleServerError are public entry points that only update what the panel shows.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class ForgotPasswordPanel : MonoBehaviour
	{
		public bool IsEducator { get; private set; }

		[SerializeField] private UITapOverlay _tapOverlay = default;
		[SerializeField] private UIInteractable _dismissButton = default;
		[SerializeField] private UIInteractable _backButton = default;
		[SerializeField] private TMP_InputField _emailField = default;
		[SerializeField] private UIInteractable _button = default;
		[SerializeField] private CanvasGroup _buttonGroup = default;
		[SerializeField] private Image _emailOutline = default;
		[SerializeField] private TextMeshProUGUI _errorMessage = default;
		[SerializeField] private Color _normalColor = default;
		[SerializeField] private Color _errorColor = default;

		[SerializeField] private GameObject _inputContainer = default;
		[SerializeField] private GameObject _successContainer = default;
		[SerializeField] private TextMeshProUGUI _successText = default;

		private IForgotPasswordPanelListener _controller = default;

		public void Init(
			IForgotPasswordPanelListener listener,
			bool isEducator)
		{
			_controller = listener;
			IsEducator = isEducator;

			// Submit starts faded and disabled until TryAnswer accepts an email.
			FadeSubmitButton(0.2f, false);
			InitInteractions();
			ResetError();
			ShowSuccess(false);

			// Focuses the email field so typing can start without a click.
			_emailField.ActivateInputField();
			_emailField.Select();
		}

		#region Event/Interact Handlers

		private void InitInteractions()
		{
			_emailField.onValueChanged.AddListener(_controller.OnForgotPasswordEmailInput);
			_button.OnClick += HandleNextButtonPressed;
			// Tapping the overlay and pressing the dismiss button both go to the same listener
			// callback.
			_tapOverlay.OnClick += _controller.OnForgotPasswordDismissClicked;
			_dismissButton.OnClick += _controller.OnForgotPasswordDismissClicked;
			_backButton.OnClick += HandleBackButton;
		}

		private void OnDisable()
		{
			_emailField.onValueChanged.RemoveListener(_controller.OnForgotPasswordEmailInput);
			_button.OnClick -= HandleNextButtonPressed;
			_tapOverlay.OnClick -= _controller.OnForgotPasswordDismissClicked;
			_dismissButton.OnClick -= _controller.OnForgotPasswordDismissClicked;
			_backButton.OnClick -= HandleBackButton;
		}

		private void HandleNextButtonPressed()
		{
			_controller.OnForgotPasswordSubmit(_emailField.text);
		}

		private void HandleBackButton()
		{
			// The back action reports IsEducator, the flag given to Init, to the listener.
			_controller.OnForgotPasswordBackClicked(IsEducator);
		}

		#endregion

		#region Button State

		/// <summary>
		/// Opacity tweens over 0.2 seconds, and the interactable and raycast flags change only when
		/// the tween finishes.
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
			// Accepts any text that contains both "@" and ".". There is no password and no stored
			// ready flag, so only the button shows the result.
			if (_emailField.text.Contains("@") && _emailField.text.Contains(".") && _emailField.text.Length > 0)
			{
				ResetError();
				FadeSubmitButton(1, true);
			}
			else
			{
				FadeSubmitButton(0.2f, false);
			}
		}

		#endregion

		#region Errors

		public void DisplayError(string error)
		{
			_emailOutline.color = _errorColor;
			_errorMessage.SetText(error);
		}

		public void ResetError()
		{
			_emailOutline.color = _normalColor;
			_errorMessage.SetText(string.Empty);
		}

		#endregion

		/// <summary>
		/// The input and success containers are always opposite: true shows only the success view,
		/// false only the input view.
		/// </summary>
		public void ShowSuccess(bool shouldShow)
		{
			_inputContainer.SetActive(!shouldShow);
			_successContainer.SetActive(shouldShow);
		}

		public void SetSuccessText(string text)
		{
			// The address is shown inside a TextMeshPro rich-text color tag, and the success view
			// is then switched on.
			_successText.SetText(
				$"An email has been sent to <color=#EB3B49>{text}</color>. " +
				"Please allow a few minutes for it to appear in your inbox. You can close this window."
			);
			ShowSuccess(true);
		}

		/// <summary>
		/// No case here starts a retry; each one only logs. The message, or "Invalid Pin" for
		/// ValidationError, is then shown under the email field.
		/// </summary>
		public void HandleServerError(ServerError error)
		{
			string errorKey = error.error.type;
			string errorMessage = error.message;
			switch (errorKey)
			{
				case ("NetworkUnreachable"):
					Debug.Log("Network not reachable with message " + errorMessage);
					break;
				case ("AuthenticationErrorGuest"):
					Debug.Log("Invalid creds with message " + errorMessage);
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
	}
}
