/*
 * Shows a featured game's title and owner in a panel that slides between two anchored positions.
 * Init fills both texts. Show refreshes the owner line and then either tweens the panel to its
 * visible spot or hands off to Hide, each using a 0.2 second bounce ease.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.FeaturedGameplay
{
	public class FeaturedGameInfoDisplay : MonoBehaviour
	{
		[SerializeField] private RectTransform _selfRect = default;
		[SerializeField] private TextMeshProUGUI _gameTitleText = default;
		[SerializeField] private TextMeshProUGUI _gameOwnerText = default;
		[SerializeField] private Vector2 _hiddenPosition = default;
		[SerializeField] private Vector2 _visiblePosition = default;

		public void Init(string title, string username)
		{
			_gameTitleText.SetText(title ?? "");
			TrySetUser(username);
		}

		private void TrySetUser(string username)
		{
			// A null or empty username falls back to a fixed placeholder name, so the owner line
			// always reads "by <name>".
			var userText = string.IsNullOrEmpty(username) ? "PixelPerson" : username;
			_gameOwnerText.SetText("by " + userText);
		}

		private void Hide(bool immediate)
		{
			if (immediate) {
				_selfRect.anchoredPosition = _hiddenPosition;
			}
			_selfRect.DOAnchorPos(_hiddenPosition, 0.2f, false).SetEase(Ease.InOutBounce);
		}

		public void Show(
			bool shouldShow,
			string author,
			bool immediate = false)
		{
			TrySetUser(author);

			if (shouldShow) {

				if (immediate) {
					_selfRect.anchoredPosition = _visiblePosition;
				}
				_selfRect.DOAnchorPos(_visiblePosition, 0.2f, false).SetEase(Ease.InOutBounce);
			} else {
				Hide(immediate);
			}
		}
	}
}
