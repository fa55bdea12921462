/*
 * Runs the intro screen. Init stores the listener, reads from the IAP manager whether buying is
 * enabled, and wires the login, signup, arcade, help, buy and exit buttons. Most clicks go
 * straight to the listener, while the buy button reports the home-screen purchase type and exit
 * quits the application. OnDisable unwires everything, and the show/hide methods toggle the
 * objects listed in _hideOnLoginSuccess.
 */
using DG.Tweening;
using PelvaNix;
using PelvaNix.UI;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

namespace PelvaNix.Bloxels.Login
{
	public class LoginIntro : MonoBehaviour
	{
		[SerializeField] private UIInteractable _helpButton;
		[SerializeField] private UIInteractable _loginButton;
		[SerializeField] private UIInteractable _signupButton;
		[SerializeField] private UIInteractable _arcadeButton;
		[SerializeField] private UIInteractable _exitButton;
		[SerializeField] private UIInteractable _buyButton;
		[SerializeField] private IAPManager _iapManager;
		[SerializeField] private GameObject[] _hideOnLoginSuccess;
		
		private IIntroListener _controller;
		private bool _buyButtonActive = true;

		public void Init(IIntroListener listener)
		{
			_controller = listener;
			_buyButtonActive = _iapManager.BuyEnabled;
			_exitButton.gameObject.SetActive(true);

			EnableInteractions();
		}

		private void EnableInteractions()
		{
			// Handlers are removed first so that repeated Init calls leave one copy of each, since
			// removing a handler that isn't present does nothing.
			DisableInteractions();
			_loginButton.OnClick += _controller.OnLoginClicked;
			_signupButton.OnClick += _controller.OnSignUpClicked;
			_arcadeButton.OnClick += _controller.OnArcadeClicked;
			_buyButton.OnClick += HandlePurchaseButton;
			_helpButton.OnClick += _controller.OnHelpClicked;
			_exitButton.OnClick += Quit;
		}

		private void DisableInteractions()
		{
			_loginButton.OnClick -= _controller.OnLoginClicked;
			_signupButton.OnClick -= _controller.OnSignUpClicked;
			_arcadeButton.OnClick -= _controller.OnArcadeClicked;
			_buyButton.OnClick -= HandlePurchaseButton;
			_helpButton.OnClick -= _controller.OnHelpClicked;
			_exitButton.OnClick -= Quit;
		}
		
		public void Quit()
		{
			Application.Quit();
		}

		private void HandlePurchaseButton()
		{
			_controller.OnPurchaseButtonClicked(PurchaseButtonType.HomeScreen);
		}

		private void OnDisable()
		{
			DisableInteractions();
		}
		
		public void ShowInteractableItems( bool shouldShow )
		{
			// Passes the bool on to one of the parameterless methods below.
			if (shouldShow) ShowInteractableItems(); else HideInteractableItems();
		}
		
		public void HideInteractableItems()
		{
			foreach( GameObject go in _hideOnLoginSuccess )
			{
				go.SetActive( false );
			}
		}

		public void ShowInteractableItems()
		{
			foreach( GameObject go in _hideOnLoginSuccess)
			{
				go.SetActive( true );
			}
			// Showing also forces the buy button on, while hiding touches only the listed objects.
			_buyButton.gameObject.SetActive(true);
		}
	}
}
