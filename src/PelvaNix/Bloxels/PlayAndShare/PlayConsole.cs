/*
 * Forwards clicks on the console's power and reset buttons to the IConsoleListener given to Init.
 * Also switches between this interactive console and a separate animated one.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class PlayConsole : MonoBehaviour
	{
		[SerializeField]
		private UIInteractable _powerButton;
		[SerializeField]
		private UIInteractable _resetButton;

		[SerializeField]
		private GameObject _backingConsole;

		private IConsoleListener _controller;

		public void Init(IConsoleListener listener)
		{
			_controller = listener;
		}

		private void OnEnable()
		{
			_powerButton.OnClick += HandlePowerButton;
			_resetButton.OnClick += HandleResetButton;
		}

		private void OnDisable()
		{
			_powerButton.OnClick -= HandlePowerButton;
			_resetButton.OnClick -= HandleResetButton;
		}

		public void SwapConsoles(bool interactableConsole, bool animatedConsole)
		{
			// Deactivating this object runs OnDisable, which detaches both button handlers until
			// it is shown again.
			gameObject.SetActive(interactableConsole);
			_backingConsole.SetActive(animatedConsole);
		}

		private void HandlePowerButton()
		{
			_controller.OnPowerPressed();
		}

		private void HandleResetButton()
		{
			_controller.OnResetPressed();
		}
	}
}
