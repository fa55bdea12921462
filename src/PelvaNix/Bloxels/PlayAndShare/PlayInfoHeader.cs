/*
 * Fills the game-info header with the title, author, play count, game id and game link, and lets
 * the author, id and link be copied to the clipboard. The id string and link are built from the
 * first two coordinate numbers. The values last set are kept in fields, so the copy buttons read
 * those rather than the labels. A successful copy briefly replaces the label with a confirmation,
 * then restores it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	[RequireComponent(typeof(ContentHeader), typeof(Animator))]
	public class PlayInfoHeader : MonoBehaviour
	{
		[SerializeField]
		private ContentHeader _contentHeader;

		[Space, Header("Extensions")]
		[SerializeField]
		private TextMeshProUGUI _author;
		[SerializeField]
		private TextMeshProUGUI _playCount;
		[SerializeField]
		private TextMeshProUGUI _gameURL;
		[SerializeField]
		private TextMeshProUGUI _gameID;

		[SerializeField]
		private UIInteractable _authorNameCopyButton;
		[SerializeField]
		private UIInteractable _gameIDCopyButton;
		[SerializeField]
		private UIInteractable _gameURLCopyButton;

		private const string LOADING_MESSAGE = "Loading...";
		private const string PLAYS = "Plays";
		private const string COPIED_TEXT = "Copied!";

		private const float SHOW_COPIED_DURATION = 1;

		private string _gameUrl;
		private string _gameAuthor;
		private string _gameCoordinate;

		public void Initialize(string gameTitle, string authorName, int playCount, int[] gameID)
		{
			_contentHeader.Initialize(gameTitle);

			// The first two coordinate numbers are joined as text with no separator, so {12, 7}
			// gives "127". An array with fewer than two elements throws here.
			string coordinateAsString = gameID[0].ToString() + gameID[1].ToString();

			SetAuthorName(authorName);
			SetPlayCount(playCount);
			SetGameID(coordinateAsString);
			SetGameURL("arcade.example/" + coordinateAsString);
		}

		private void OnEnable()
		{
			_authorNameCopyButton.OnClick += CopyAuthorNameToClipboard;
			_gameIDCopyButton.OnClick += CopyIDToClipboard;
			_gameURLCopyButton.OnClick += CopyURLToClipboard;
		}

		private void OnDisable()
		{
			_authorNameCopyButton.OnClick -= CopyAuthorNameToClipboard;
			_gameIDCopyButton.OnClick -= CopyIDToClipboard;
			_gameURLCopyButton.OnClick -= CopyURLToClipboard;
		}


		public void ResetToLoadingState()
		{
			_contentHeader.ResetToLoadingState();
			SetLoading(true);
		}

		private void SetAuthorName(string author)
		{
			_gameAuthor = author;
			_author.SetText(author);
		}

		private void SetPlayCount(int playCount)
		{
			_playCount.SetText(playCount.ToString() + " " + PLAYS);
			SetLoading(false);
		}

		private void SetGameID(string gameID)
		{
			_gameCoordinate = gameID;
			_gameID.SetText(gameID);
			SetLoading(false);
		}

		private void SetGameURL(string gameURL)
		{
			_gameUrl = gameURL;
			_gameURL.SetText(gameURL);
			SetLoading(false);
		}

		/// <summary>
		/// Only the play count label depends on loading: it is hidden while loading, and any of the
		/// setters shows it again.
		/// </summary>
		private void SetLoading(bool isLoading)
		{
			_playCount.gameObject.SetActive(!isLoading);
		}

		private void CopyAuthorNameToClipboard()
		{
			// Copies the stored value rather than the label, so a second tap while "Copied!" is
			// showing still copies the name and restores it correctly.
			string initialString = _gameAuthor;
			if (ClipboardUtilities.Copy(initialString))
			{
				StartCoroutine(showCopiedTextForTMP(initialString, _author));
			}
		}

		private void CopyIDToClipboard()
		{
			string initialString = _gameCoordinate;
			if (ClipboardUtilities.Copy(initialString))
			{
				StartCoroutine(showCopiedTextForTMP(initialString, _gameID));
			}
		}

		private void CopyURLToClipboard()
		{
			Debug.Log("Copy URL");
			string initialString = _gameUrl;
			if (ClipboardUtilities.Copy(initialString))
			{
				StartCoroutine(showCopiedTextForTMP(initialString, _gameURL));
			}
		}

		/// <summary>
		/// Shows COPIED_TEXT for SHOW_COPIED_DURATION seconds, then puts the passed text back.
		/// </summary>
		private IEnumerator showCopiedTextForTMP(string originalText, TextMeshProUGUI tmpField)
		{
			var initialString = originalText;
			tmpField.SetText(COPIED_TEXT);
			yield return new WaitForSeconds(SHOW_COPIED_DURATION);
			tmpField.SetText(initialString);
		}
	}
}
