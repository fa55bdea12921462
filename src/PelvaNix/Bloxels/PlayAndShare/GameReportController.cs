/*
 * Runs the report-a-game dialog. Init shows it with the prompt text and live controls. A send with
 * non-empty text swaps in the thank-you text, switches the controls off and, two seconds later,
 * hands the text to the listener. Cancel goes straight to the listener, and Hide clears the input
 * and hides the container.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class GameReportController : MonoBehaviour
	{
		[SerializeField]
		private GameObject _container;
		[SerializeField]
		private TMP_InputField _inputField;
		[SerializeField]
		private TextMeshProUGUI _title;
		[SerializeField]
		private TextMeshProUGUI _secondaryTitle;
		[SerializeField]
		private UIInteractable _sendButton;
		[SerializeField]
		private UIInteractable _cancelButton;

		private IGameReportListener _controller;

		private const string DEFAULT_TITLE = "Report this game?";
		private const string DEFAULT_SECONDARY = "Please let us know what is wrong with this game. Is it offensive? Does it have bad language? Is it bullying?";


		private const string COMPLETE_TITLE = "Thank You!";
		private const string COMPLETE_SECONDARY = "This game has been reported to moderation.";

		/// <summary>
		/// Handlers are attached while this component is enabled and removed in OnDisable, so
		/// enabling it again does not stack a second subscription.
		/// </summary>
		private void OnEnable()
		{
			_sendButton.OnClick += HandleSendPressed;
			_cancelButton.OnClick += HandleCancelPressed;
		}

		private void OnDisable()
		{
			_sendButton.OnClick -= HandleSendPressed;
			_cancelButton.OnClick -= HandleCancelPressed;
		}

		public void Init(IGameReportListener listener)
		{
			_controller = listener;

			SetText(DEFAULT_TITLE, DEFAULT_SECONDARY);
			EnableInteractions(true);

			_container.SetActive(true);
		}

		public void Hide()
		{
			// Clearing the text here means the next Init starts with an empty field.
			_inputField.text = string.Empty;
			_container.SetActive(false);
		}

		private void Send(string reportText)
		{
			SetText(COMPLETE_TITLE, COMPLETE_SECONDARY);
			EnableInteractions(false);
			StartCoroutine(SendDelay(reportText));
		}

		private IEnumerator SendDelay(string reportText)
		{
			yield return new WaitForSeconds(2f);

			_controller.OnGameReportSend(reportText);
		}

		private void SetText(string primary, string secondary)
		{
			_title.SetText(primary);
			_secondaryTitle.SetText(secondary);
		}

		private void EnableInteractions(bool shouldEnable)
		{
			_sendButton.enabled = shouldEnable;
			_cancelButton.enabled = shouldEnable;
			_inputField.interactable = shouldEnable;
		}

		private async void HandleSendPressed()
		{
			string reportText = _inputField.text;
			// An empty or null report is ignored, and the dialog stays as it is.
			if (string.IsNullOrEmpty(reportText))
				return;

			Send(reportText);
		}

		private void HandleCancelPressed()
		{
			_controller.OnGameReportCancel();
		}

	}
}
