/*
 * Runs a help panel with four mutually exclusive views: a button row for purchasing or entering a
 * code, a multiplication captcha, a code entry form and an already-registered notice. Clicks and
 * field edits go to an IHelpListener, except code input, which is upper-cased here first. The
 * Show/Hide methods switch between views, and TryAnswer, TryCodeString and ShowCodeError update
 * the submit buttons and the error text. Init must run before use: it fades and disables both
 * submit buttons, picks a new captcha question and subscribes the handlers that OnDisable removes.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class HelpPanel : MonoBehaviour
	{
		[SerializeField] private UITapOverlay _tapOverlay = default;
		[SerializeField] private UIInteractable _dismissButton = default;

		[Header("Button")]
		[SerializeField] private RectTransform _buttonContainer = default;
		[FormerlySerializedAs("_webButton")]
		[SerializeField] private UIInteractable _purchaseButton = default;
		[SerializeField] private UIInteractable _tryCodeButton = default;

		[Space]
		[Header("Captcha")]
		[SerializeField] private RectTransform _captchaContainer = default;
		[SerializeField] private TMP_InputField _answerField = default;
		[SerializeField] private UIInteractable _submitButton = default;
		[SerializeField] private TextMeshProUGUI _questionField = default;
		[SerializeField] private CanvasGroup _captchaButtonGroup = default;

		[Space]
		[Header("Code")]
		[SerializeField] private RectTransform _codeContainer = default;
		[SerializeField] private TMP_InputField _codeInput = default;
		[SerializeField] private UIInteractable _codeSubmit = default;
		[SerializeField] private CanvasGroup _codeSubmitButtonGroup = default;
		[SerializeField] private TextMeshProUGUI _errorMessage = default;
		[SerializeField] private Image _codeInputOutline = default;
		[SerializeField] private Color _positiveColor = default;
		[SerializeField] private Color _negativeColor = default;

		[SerializeField] private RectTransform _alreadyRegisteredContainer = default;
		[SerializeField] private UIInteractable _loginButton = default;

		/// <summary>
		/// Operands of the current captcha question; TryAnswer compares the typed answer with their
		/// product.
		/// </summary>
		private int _a, _b;

		private IHelpListener _controller = default;
		private IAPManager _iapManager = default;

		public void Init(IHelpListener listener, IAPManager iapManager)
		{
			_controller = listener;
			_iapManager = iapManager;

			FadeSubmitButton(_captchaButtonGroup, 0.2f, false);
			FadeSubmitButton(_codeSubmitButtonGroup, 0.2f, false);

			// Both calls leave the button row as the only visible view.
			HideCaptcha();
			HideCodeActivation();
			GenerateQuestion();

			_purchaseButton.gameObject.SetActive(true);
			InitInteractions();
		}

		#region Event and Interactions

		private void InitInteractions()
		{
			_dismissButton.OnClick += _controller.OnHelpPanelDismiss;
			_tapOverlay.OnClick += _controller.OnHelpPanelDismiss;
			_purchaseButton.OnClick += HandlePurchaseButton;
			_submitButton.OnClick += _controller.OnGoButtonClicked;
			_answerField.onValueChanged.AddListener(_controller.OnMathInputComplete);
			_tryCodeButton.OnClick += ShowCodeActivation;
			_codeInput.onValueChanged.AddListener(HandleCodeInput);
			_codeSubmit.OnClick += HandleCodeSubmit;
			_loginButton.OnClick += _controller.OnPersonalLoginClicked;
		}

		private void OnDisable()
		{
			_dismissButton.OnClick -= _controller.OnHelpPanelDismiss;
			_tapOverlay.OnClick -= _controller.OnHelpPanelDismiss;
			_purchaseButton.OnClick -= HandlePurchaseButton;
			_submitButton.OnClick -= _controller.OnGoButtonClicked;
			_answerField.onValueChanged.RemoveListener(_controller.OnMathInputComplete);
			_tryCodeButton.OnClick -= ShowCodeActivation;
			_codeInput.onValueChanged.RemoveListener(HandleCodeInput);
			_codeSubmit.OnClick -= HandleCodeSubmit;
			_loginButton.OnClick -= _controller.OnPersonalLoginClicked;
		}

		private void HandleCodeInput(string s)
		{
			// Upper-cases the code and writes it back into the field, so the field and the
			// listener both get the upper-case form. For example, "cns-ab" becomes "CNS-AB".
			s = s.ToUpperInvariant();
			_codeInput.text = s;
			_controller.OnCodeInput(s);
		}

		private void HandlePurchaseButton()
		{
			_controller.OnPurchaseButtonClicked(PurchaseButtonType.HelpMenu);
		}

		private void HandleCodeSubmit()
		{
			_controller.OnCodeSubmit(_codeInput.text);
		}

		#endregion

		#region Math Captcha

		private void GenerateQuestion()
		{
			// Unity's integer Random.Range excludes its maximum, so each operand is 1 to 8. For
			// example, 3 and 7 give the question "3 x 7 =" with the answer 21.
			_a = Random.Range(1, 9);
			_b = Random.Range(1, 9);
			var captcha = string.Format("{0} x {1} =", _a, _b);
			_questionField.SetText(captcha);
		}

		#endregion

		#region Show/Hide

		/// <summary>
		/// Each Show/Hide method sets all four containers, so exactly one view is active after any
		/// of them runs.
		/// </summary>
		public void ShowCaptcha()
		{
			_buttonContainer.gameObject.SetActive(false);
			_codeContainer.gameObject.SetActive(false);
			_captchaContainer.gameObject.SetActive(true);
			_alreadyRegisteredContainer.gameObject.SetActive(false);
		}

		public void HideCaptcha()
		{
			_buttonContainer.gameObject.SetActive(true);
			_codeContainer.gameObject.SetActive(false);
			_captchaContainer.gameObject.SetActive(false);
			_alreadyRegisteredContainer.gameObject.SetActive(false);
		}

		public void HideCodeActivation()
		{
			_buttonContainer.gameObject.SetActive(true);
			_codeContainer.gameObject.SetActive(false);
			_captchaContainer.gameObject.SetActive(false);
			_alreadyRegisteredContainer.gameObject.SetActive(false);
		}

		public void ShowCodeActivation()
		{
			_buttonContainer.gameObject.SetActive(false);
			_codeContainer.gameObject.SetActive(true);
			_captchaContainer.gameObject.SetActive(false);
			_alreadyRegisteredContainer.gameObject.SetActive(false);
		}

		public void ShowAlreadyRegistered()
		{
			_buttonContainer.gameObject.SetActive(false);
			_codeContainer.gameObject.SetActive(false);
			_captchaContainer.gameObject.SetActive(false);
			_alreadyRegisteredContainer.gameObject.SetActive(true);
		}

		#endregion

		#region Button Handling

		public void FadeSubmitButton(CanvasGroup buttonGroup, float alpha, bool isReadyForInput)
		{
			buttonGroup.DOFade(alpha, 0.2f).OnComplete(() =>
			{
				buttonGroup.blocksRaycasts = isReadyForInput;
				buttonGroup.interactable = isReadyForInput;
			});
		}

		public void TryAnswer(string attemptString)
		{
			// Non-numeric input fails TryParse and counts as wrong. A correct answer enables the
			// submit button and turns the text green; a wrong one turns it red but leaves the
			// button's state as it was.
			var isValid = int.TryParse(attemptString, out var attempt);
			if (isValid && _a * _b == attempt)
			{
				FadeSubmitButton(_captchaButtonGroup, 1, true);
				_answerField.textComponent.color = UIColorBank.greenMedium;
			}
			else
			{
				_answerField.textComponent.color = UIColorBank.redMedium;
			}
		}

		#endregion

		public void TryCodeString(string attempt)
		{
			// Codes shorter than 14 characters are treated as still being typed: submit is
			// disabled, no error is shown and the outline stays neutral.
			if (attempt.Length < 14) {
				FadeSubmitButton(_codeSubmitButtonGroup, 0.2f, false);
				_errorMessage.SetText(string.Empty);
				_codeInputOutline.color = _positiveColor;
				return;
			}

			// At 14 or more characters, the code must contain both "CNS-" and "-ACCT" somewhere.
			// For example, "CNS-12345-ACCT", which is 14 characters, enables submit.
			if (attempt.Contains("CNS-") && attempt.Contains("-ACCT")) {
				FadeSubmitButton(_codeSubmitButtonGroup, 1f, true);
				_errorMessage.SetText(string.Empty);
				_codeInputOutline.color = _positiveColor;
				return;
			}

			// Any other code of 14 or more characters disables submit and points the user to the
			// educator hub instead.
			FadeSubmitButton(_codeSubmitButtonGroup, 0.2f, false);
			_errorMessage.SetText("This might be a valid EDU Hub code. Educators, please use the EDU Hub at https://educators.example.");
			_codeInputOutline.color = _negativeColor;
		}

		/// <summary>
		/// Disables submit and shows the message with the negative outline. A DuplicateEntryError
		/// type also switches to the already-registered view, which hides the code form.
		/// </summary>
		public void ShowCodeError(string message, string type = null)
		{
			FadeSubmitButton(_codeSubmitButtonGroup, 0.2f, false);
			_errorMessage.SetText(message);
			_codeInputOutline.color = _negativeColor;

			if (type == "DuplicateEntryError") {
				ShowAlreadyRegistered();
			}
		}
	}
}
