/*
 * Drives the class-code entry step. The panel focuses the input and forwards each change to the
 * listener. The submit button stays faded and disabled until TryAnswer sees a six-character code.
 * Submitting, by button or by Enter key, sends the field's text to the listener, and server errors
 * come back through HandleServerError to be shown with a red outline. Init wires the events and
 * OnDisable removes them.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
    public class ClassCodePanel : MonoBehaviour
    {
        [SerializeField] private UIInteractable _dismissButton = default;
        [SerializeField] private UIInteractable _backButton = default;
        [SerializeField] private TMP_InputField _inputField = default;
        [SerializeField] private UIInteractable _button = default;

        [SerializeField] private CanvasGroup _buttonGroup = default;
        [SerializeField] private Image _inputOutline = default;

        [SerializeField] private TextMeshProUGUI _errorMessage = default;
        [SerializeField] private Color _normalColor = default;
        [SerializeField] private Color _errorColor = default;

        private IClassCodeListener _controller;

        public void Init(IClassCodeListener listener)
        {
            _controller = listener;
            // Starts with the submit button faded to 0.2 and not interactive, and clears any
            // earlier error.
            FadeSubmitButton(0.2f, false);
            InitInteractions();
            ResetError();

            _inputField.ActivateInputField();
            _inputField.Select();
        }

        private void InitInteractions()
        {
            _inputField.onValueChanged.AddListener(_controller.OnClassCodeInput);
            _button.OnClick += HandleNextButtonPressed;
            _dismissButton.OnClick += _controller.OnClassCodePanelDismiss;
            _backButton.OnClick += _controller.OnClassCodePanelBack;
        }

        private void OnDisable()
        {
            _inputField.onValueChanged.RemoveListener(_controller.OnClassCodeInput);
            _button.OnClick -= HandleNextButtonPressed;
            _dismissButton.OnClick -= _controller.OnClassCodePanelDismiss;
            _backButton.OnClick -= _controller.OnClassCodePanelBack;
        }

        private void Update()
        {
            // Enter submits only while the button group is interactable, which is true only after
            // a fade to the ready state has finished.
            if (!_buttonGroup.interactable)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                HandleNextButtonPressed();
            }
        }

        private void HandleNextButtonPressed()
        {
            _controller.OnClassCodeSubmit(_inputField.text);
        }

        public void FadeSubmitButton(float alpha, bool isReadyForInput)
        {
            // Raycast blocking and interactivity change only when the 0.2-second fade ends, so
            // during the fade the button keeps its previous state.
            _buttonGroup.DOFade(alpha, 0.2f).OnComplete(() => {
                _buttonGroup.blocksRaycasts = isReadyForInput;
                _buttonGroup.interactable = isReadyForInput;
            });
        }

        public void TryAnswer(string attemptString)
        {
            var code = attemptString.ToUpper();

            // Only the length of the raw string is checked. Exactly 6 characters clears the error
            // and enables submit; any other length disables submit.
            if (attemptString.Length == 6)
            {
                ResetError();
                FadeSubmitButton(1f, true);
            }
            else
            {
                FadeSubmitButton(0.2f, false);
            }

            // The uppercase copy is written only to the displayed text component. _inputField.text
            // is not changed, and that is the value HandleNextButtonPressed submits.
            _inputField.textComponent.SetText(code, true);
        }

        public void DisplayError(string error)
        {
            _inputOutline.color = _errorColor;
            _errorMessage.SetText(error, true);
        }

        public void ResetError()
        {
            _inputOutline.color = _normalColor;
            _errorMessage.SetText(string.Empty, true);
        }

        public void HandleServerError(ServerError error)
        {
            var errorType = error.error.type;
            var message = error.message;

            // Each error type is logged. Only ValidationError replaces the message shown to the
            // user, with "Invalid Pin"; every other type shows the server's own message.
            switch (errorType)
            {
                case "ValidationError":
                    UnityEngine.Debug.LogError("Validation Error with message : " + message);
                    message = "Invalid Pin";
                    break;
                case "AuthenticationError":
                    UnityEngine.Debug.LogError("Not authenticated with message: " + message);
                    break;
                case "AccountOutOfDateError":
                    UnityEngine.Debug.LogError("Your account is out of date with message: " + message);
                    break;
                case "AccountLockedError":
                    UnityEngine.Debug.LogError("Your account has been locked with message: " + message);
                    break;
                case "NotFoundError":
                    UnityEngine.Debug.LogError("User not found with message: " + message);
                    break;
                case "MissingFieldError":
                    UnityEngine.Debug.LogError("Missed something on the login form with message: " + message);
                    break;
                default:
                    UnityEngine.Debug.LogError("Unexpected error: " + message);
                    break;
            }

            DisplayError(message);
        }
    }
}
