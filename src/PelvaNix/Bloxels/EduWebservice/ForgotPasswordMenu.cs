/*
 * Runs a forgot-password panel that clears itself each time it is enabled and only lets the user
 * send once the input holds both "@" and ".". On send it passes the entered text to a callback
 * supplied through Initialize. It then shows either a success or an error message, based on the
 * boolean the callback returns. The back button hands closing over to the controller. Listeners
 * are added in OnEnable and removed in OnDisable, so repeated show and hide cycles do not stack
 * handlers.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace PelvaNix.Bloxels.EduWebservice
{
    public class ForgotPasswordMenu : MonoBehaviour
    {
        #region SerializeFields

        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private UIInteractable _button;
        [SerializeField] private CanvasGroup _buttonCanvasGroup;
        [SerializeField] private Button _backButton;
        [SerializeField] private TextMeshProUGUI _successMessage;
        [SerializeField] private TextMeshProUGUI _errorMessage;

        #endregion

        #region Private

          private HomeSceneController _controller;
        /// <summary>
        /// Set only by Initialize; a true result from it selects the success message and false
        /// selects the error message.
        /// </summary>
        Func<string, Task<bool>> requestResetPassword;

        #endregion

        #region Lifecycle

        private void OnEnable()
        {
            // Runs on every enable so a reopened panel starts blank, with no message showing and
            // send disabled.
            HideMessages();
            ResetInputField();
            ResetSendButton();

            // Connect UI Elements
            _inputField.onValueChanged.AddListener(HandleValueChanged);
            _button.OnClick += HandleSendButtonPressed;
            _backButton.onClick.AddListener(HandleBackButtonPressed);
        }

        private void OnDisable()
        {
            _inputField.onValueChanged.RemoveListener(HandleValueChanged);
            _button.OnClick -= HandleSendButtonPressed;
            _backButton.onClick.RemoveListener(HandleBackButtonPressed);
        }

        #endregion

        #region Public

        public void Initialize(HomeSceneController controller, Func<string, Task<bool>> RequestResetPassword)
        {
            _controller = controller;
            requestResetPassword = RequestResetPassword;
        }

        private void HideMessages()
        {
            _successMessage.gameObject.SetActive(false);
            _errorMessage.gameObject.SetActive(false);
        }

        private void ResetInputField()
        {
            _inputField.text = string.Empty;
        }

        private void ResetSendButton()
        {
            // Dimming alone would not stop clicks, so raycasts and interaction are also turned
            // off.
            _buttonCanvasGroup.alpha = 0.25f;
            _buttonCanvasGroup.blocksRaycasts = false;
            _buttonCanvasGroup.interactable = false;
            _button.GetComponentInChildren<TextMeshProUGUI>().SetText("...");
        }

        private void AllowSendButton()
        {
            _buttonCanvasGroup.alpha = 1f;
            _buttonCanvasGroup.blocksRaycasts = true;
            _buttonCanvasGroup.interactable = true;
            _button.GetComponentInChildren<TextMeshProUGUI>().SetText("Send");
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        #endregion

        /// <summary>
        /// Toggles both messages on each result so only one is ever visible, then returns the
        /// callback's result unchanged.
        /// </summary>
        private async Task<bool> RequestResetPassword(string email)
        {
            bool success = await requestResetPassword(_inputField.text);

            if (success)
            {
                _successMessage.gameObject.SetActive(true);
                _errorMessage.gameObject.SetActive(false);
                _successMessage.SetText("An email has been sent to " + email);
            }
            else
            {
                _successMessage.gameObject.SetActive(false);
                _errorMessage.gameObject.SetActive(true);
                _errorMessage.SetText("No user found for " + email);
            }

            return success;
        }

        private void HandleSendButtonPressed()
        {
            Debug.Log("Send " + _inputField.text);
            RequestResetPassword(_inputField.text);
        }

        private void HandleBackButtonPressed()
        {
            // Uses the controller stored by Initialize, which must have run before the back button
            // is pressed.
            _controller.ShowForgotPasswordMenu(false);
        }

        private void HandleValueChanged(string text)
        {
            if (text.Contains("@") && text.Contains("."))
            {
                AllowSendButton();
            }
            else
            {
                ResetSendButton();
            }
        }
    }
}
