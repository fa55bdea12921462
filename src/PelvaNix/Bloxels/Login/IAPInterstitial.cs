/*
 * Drives the in-app purchase panel: a price and purchase button, a restore button, and a
 * multiplication question whose correct answer enables the submit button. Init stores the listener
 * and store manager, wires every button and the answer field to the listener, then walks the store
 * controller chain, filling the price and resetting the question view. Any exception there becomes
 * one OnIAPInitError call whose message carries the number of the check that failed. Show and hide
 * calls swap between the purchase buttons and the question.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Analytics;
using System;

namespace PelvaNix.Bloxels.Login
{
    public sealed class IAPInterstitial : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _dismissButton = default;

        [Header("Button")]
        [SerializeField]
        private RectTransform _buttonContainer = default;

        [SerializeField]
        private UIInteractable _purchaseButton = default;

        [SerializeField]
        private TextMeshProUGUI _priceText = default;

        [SerializeField]
        private UIInteractable _restoreButton = default;

        [Space]
        [Header("Captcha")]
        [SerializeField]
        private RectTransform _captchaContainer = default;

        [SerializeField]
        private TMP_InputField _answerField = default;

        [SerializeField]
        private UIInteractable _submitButton = default;

        [SerializeField]
        private TextMeshProUGUI _questionField = default;

        [SerializeField]
        private CanvasGroup _captchaButtonGroup = default;

        private int _a;
        private int _b;

        private IPurchaseListener _controller;
        private IAPManager _iapManager;

        public void Init(IPurchaseListener listener, IAPManager iapManager)
        {
            _controller = listener;
            _iapManager = iapManager;

            InitInteractions();

            // Each check sets its own code just before throwing, so 1 to 5 name the null found; an
            // exception from any other call in the block reports code 0.
            int errorCode = 0;

            try
            {
                if (null == _iapManager)
                {
                    errorCode = 1;
                    throw new Exception();
                }
                if (null == _iapManager.StoreController)
                {
                    errorCode = 2;
                    throw new Exception();
                }

                if (null == _iapManager.StoreController.products)
                {
                    errorCode = 3;
                    throw new Exception();
                }

                var product = _iapManager.StoreController.products.WithID(IAPManager.PRODUCT_ID_LIFETIME_HOME_ACCOUNT);

                // A missing product or metadata leaves the price text as it is; a null localized
                // price string shows the fixed fallback text instead.
                if (null != product && null != product.metadata)
                {
                    if (null == _priceText)
                    {
                        errorCode = 4;
                        throw new Exception();
                    }
                    _priceText.SetText(product.metadata.localizedPriceString ?? "19.99");
                }

                // The submit group starts dimmed and, once the fade ends, non-interactive, with
                // the purchase buttons shown and a fresh question.
                FadeSubmitButton(_captchaButtonGroup, 0.2f, false);
                HideCaptcha();

                GenerateQuestion();

                if (null == _restoreButton)
                {
                    errorCode = 5;
                    throw new Exception();
                }

                _restoreButton.gameObject.SetActive(false);
            }
            catch (Exception)
            {
                _controller.OnIAPInitError($"We're having difficulty contacting the app store, please contact support with code IAP{errorCode}");
            }
        }

        private void InitInteractions()
        {
            // Subscriptions go straight to the listener's methods and are added only here;
            // OnDisable removes the same set, so Init must run again to restore them.
            _dismissButton.OnClick += _controller.OnIapPanelDismiss;
            _purchaseButton.OnClick += _controller.OnIapPurchaseClicked;
            _submitButton.OnClick += _controller.OnConfirmIapPurchaseClicked;
            _answerField.onValueChanged.AddListener(_controller.OnIapMathInputComplete);
            _restoreButton.OnClick += _controller.OnRestorePurchasesClicked;
        }

        private void OnDisable()
        {
            _dismissButton.OnClick -= _controller.OnIapPanelDismiss;
            _purchaseButton.OnClick -= _controller.OnIapPurchaseClicked;
            _submitButton.OnClick -= _controller.OnConfirmIapPurchaseClicked;
            _answerField.onValueChanged.RemoveListener(_controller.OnIapMathInputComplete);
            _restoreButton.OnClick -= _controller.OnRestorePurchasesClicked;
        }

        private void GenerateQuestion()
        {
            // Unity's integer Random.Range excludes the upper bound, so each factor is 1 to 8 and
            // the answer 1 to 64.
            _a = UnityEngine.Random.Range(1, 9);
            _b = UnityEngine.Random.Range(1, 9);

            var question = $"{_a} x {_b} =";
            _questionField.SetText(question);
        }

        public void ShowCaptcha()
        {
            _buttonContainer.gameObject.SetActive(false);
            _captchaContainer.gameObject.SetActive(true);
        }

        public void HideCaptcha()
        {
            _buttonContainer.gameObject.SetActive(true);
            _captchaContainer.gameObject.SetActive(false);
        }

        public void FadeSubmitButton(CanvasGroup buttonGroup, float alpha, bool isReadyForInput)
        {
            // Raycast blocking and interactivity change only when the 0.2 s fade completes, so a
            // group being faded in stays unclickable until then.
            buttonGroup.DOFade(alpha, 0.2f)
            .OnComplete(() =>
            {
                buttonGroup.blocksRaycasts = isReadyForInput;
                buttonGroup.interactable = isReadyForInput;
            });
        }

        public void TryAnswer(string attemptString)
        {
            // A non-numeric or wrong attempt dims the submit group; for the question 3 x 7, only
            // text that parses to 21 enables it and turns the answer green.
            if (Int32.TryParse(attemptString, out int attempt) && _a * _b == attempt)
            {
                FadeSubmitButton(_captchaButtonGroup, 1, true);
                _answerField.textComponent.color = UIColorBank.greenMedium;
            }
            else
            {
                FadeSubmitButton(_captchaButtonGroup, 0.2f, false);
                _answerField.textComponent.color = UIColorBank.redMedium;
            }
        }
    }
}
