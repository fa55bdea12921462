/*
 * Runs the unpublish confirmation dialog without a text field. Confirming shows the removal
 * message, switches both buttons off and calls the listener's OnGameUnpublish after two seconds.
 * Cancel calls OnGameUnpublishCancel at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class GameUnpublishController : MonoBehaviour
	{
		[SerializeField]
		private GameObject _container;
		[SerializeField]
		private TextMeshProUGUI _title;
		[SerializeField]
		private TextMeshProUGUI _secondaryTitle;
		[SerializeField]
		private UIInteractable _cancelButton;
		[SerializeField]
		private UIInteractable _confirmUnpublishButton;

		private IGameUnpublishListener _controller;
		private const string DEFAULT_TITLE = "Unpublish this game?";
		private const string DEFAULT_SECONDARY = "Are you sure you want to unpublish your game from the Arcade?";

		private const string COMPLETE_TITLE = "Unpublished";
		private const string COMPLETE_SECONDARY = "This game has been removed from the Arcade.";

		private void OnEnable()
		{
			_cancelButton.OnClick += HandleCancelPressed;
			_confirmUnpublishButton.OnClick += HandleConfirmUnpublishPressed;
		}

		private void OnDisable()
		{
			_cancelButton.OnClick -= HandleCancelPressed;
			_confirmUnpublishButton.OnClick -= HandleConfirmUnpublishPressed;
		}

		public void Init(IGameUnpublishListener listener)
		{
			_controller = listener;

			SetText(DEFAULT_TITLE, DEFAULT_SECONDARY);
			EnableInteractions(true);

			_container.SetActive(true);
		}

		public void Hide()
		{
			_container.SetActive(false);
		}

		/// <summary>
		/// The completion text appears before the listener is told anything; the listener only
		/// hears of the confirmation when the delayed coroutine finishes.
		/// </summary>
		private void Unpublish()
		{
			SetText(COMPLETE_TITLE, COMPLETE_SECONDARY);
			EnableInteractions(false);
			StartCoroutine(SendDelay());
		}

		/// <summary>
		/// The coroutine runs on this MonoBehaviour, so if its GameObject is deactivated during the
		/// two-second wait, the coroutine stops and the listener is not called.
		/// </summary>
		private IEnumerator SendDelay()
		{
			yield return new WaitForSeconds(2f);

			_controller.OnGameUnpublish();
		}

		private void SetText(string primary, string secondary)
		{
			_title.SetText(primary);
			_secondaryTitle.SetText(secondary);
		}

		private void EnableInteractions(bool shouldEnable)
		{
			_confirmUnpublishButton.enabled = shouldEnable;
			_cancelButton.enabled = shouldEnable;
		}

		private async void HandleConfirmUnpublishPressed()
		{
			Unpublish();
		}

		private void HandleCancelPressed()
		{
			_controller.OnGameUnpublishCancel();
		}

	}
}
