/*
 * Drives the panel shown before a shared game is played. Init fetches the game through the
 * supplied request method and starts the music download. It then sets up the background, header,
 * console, cartridge, screenshots, buttons, favorite and engine label from the result. Child
 * components report back through the listener interfaces this class implements. Power leads to the
 * cartridge animation and then to OnGamePlay. Report and unpublish hide the main content, open
 * their dialog and restore the content when it finishes. Requests go to the IPlayInfoListener, and
 * server errors go to the NotificationCenter.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace PelvaNix.Bloxels.PlayAndShare
{
	public class PlayInfoController : MonoBehaviour,
									  IConsoleListener,
									  IInfoContainerListener,
									  IScreenshotListener,
									  ICartAnimationListener,
									  IGameReportListener,
									  IGameUnpublishListener,
									  IContentContainerListener,
									  IHandleServerError
	{
		[Space, Header("Containers")]
		[SerializeField]
		private PlayInfoContentContainer _container;
		[SerializeField]
		private GameReportController _gameReport;
		[SerializeField]
		private GameUnpublishController _gameUnpublishController;
		/// <summary>
		/// Holds the main panel content, which is hidden while the report or unpublish dialog is
		/// open and shown again by their cancel handlers.
		/// </summary>
		[SerializeField]
		private GameObject _componentContainer;

		[Space, Header("Header")]
		[SerializeField]
		private PlayInfoHeader _header;

		[Space, Header("Console")]
		[SerializeField]
		private PlayConsole _console;

		[Space, Header("Cartridge")]
		[SerializeField]
		private PlayInfoCartAnimation _cartridgeAnimation;

		[Space, Header("Screenshots")]
		[SerializeField]
		private PlayInfoScreenshots _screenshots;

		[Space, Header("Buttons")]
		[SerializeField]
		private PlayInfoButton _playButton;
		[SerializeField]
		private PlayInfoButton _cancelButton;

		[SerializeField]
		private PlayInfoButton _reportButton;
		[SerializeField]
		private PlayInfoButton _unpublishGameButton;
		[SerializeField]
		private PlayInfoButton _favoriteButton;
		[SerializeField]
		private PlayInfoButton _shareButton;

		[SerializeField]
		private PlayInfoButton _cartridgeInvisibleButton;

		private IPlayInfoListener _controller;
		private SoundManager _soundManager;

		public NotificationCenter Notifications { get { return SingletonComponent<NotificationCenter>.Instance; } }
		public ServicesManager ServicesManager { get { return SingletonComponent<ServicesManager>.Instance; } }

		/// <summary>
		/// Set by Init and cleared by Hide. Sharing, reporting, unpublishing and favorite setup
		/// read it, so they rely on a prior successful Init.
		/// </summary>
		private SharedGameMeta _currentSharedGameMeta;
		[SerializeField]
		private Favorite _favorite;

		[SerializeField]
		private Image _engineIcon;
		[SerializeField]
		private TextMeshProUGUI _engineText;
		[SerializeField]
		private Sprite _platformerIcon;
		[SerializeField]
		private Sprite _topDownIcon;


		[SerializeField] private Toggle _hasEndFlag;

		public async Task Init(IPlayInfoListener listener,
													 Func<string, Task<ServerResponse<ServerGame>>> requestMethod,
													 SharedGameMeta sharedGameMeta,
													 SoundManager soundManager,
													 HashSet<string> currentUserFavorites = null)
		{
			_controller = listener; _soundManager = soundManager; _currentSharedGameMeta = sharedGameMeta;
			GameMetaData gmd = null;

			// Set before the fetch, so the handler already holds this game's id if anything fails
			// from here on.
			ExceptionHandler.LastKnownGameId = sharedGameMeta._id;
			gmd = await GetGame(requestMethod, sharedGameMeta);
			// On a failed fetch the error has been shown; the panel is left uninitialized and a
			// report is sent.
			if (gmd == null)
			{
				ExceptionHandler.Instance.PreemptiveReport("Fetch arcade game resulted in null");
				return;
			}

			// attempt to download all tracks
			Stopwatch timer = new Stopwatch();
			// The track download is started but not awaited. Its callback only logs the elapsed
			// time, and Init carries on at once.
			timer.Start();
			ServicesManager.S3DataService.FetchAllTracksForGame(
				gmd.settings.GlobalMusic,
				gmd.asset.MusicTriggerTrackList, (List<AudioClip> clips, ServerError error) =>
				{
					timer.Stop();
					UnityEngine.Debug.Log($"{sharedGameMeta.title} tracks downloaded in {timer.ElapsedMilliseconds}ms");
				});

			InitializeComponents(sharedGameMeta, gmd);
			SetupFavorite(currentUserFavorites);
			SetEngineInfo(_currentSharedGameMeta);
		}

		private void SetEngineInfo(SharedGameMeta meta)
		{
			// Any engine type other than Platform gets the top-down icon and label.
			GameSettings.Type engineType = (GameSettings.Type)meta.engineType;

			_engineIcon.sprite = engineType == GameSettings.Type.Platform ? _platformerIcon : _topDownIcon;
			_engineText.SetText(engineType == GameSettings.Type.Platform ? "Platformer" : "Top Down");
		}

		/// <summary>
		/// Passes the game reference from the shared meta to the request. On an error response, the
		/// error is shown and null is returned. Otherwise the server game is split and its metadata
		/// returned through an as-cast, so metadata of another type also yields null, which Init
		/// treats as a failed fetch.
		/// </summary>
		private async Task<GameMetaData> GetGame(Func<string, Task<ServerResponse<ServerGame>>> requestMethod, SharedGameMeta sharedGameMeta)
		{
			ServerResponse<ServerGame> response = await requestMethod(sharedGameMeta.sharedGame);
			if (response.error != null)
			{
				HandleServerError(response.error);
				return null;
			}
			ServerGame game = response.data;

			Game activeGame;
			AssetMetaData<Game> gameMetaData;
			game.Split(out gameMetaData, out activeGame);

			return gameMetaData as GameMetaData;
		}

		private void InitializeComponents(SharedGameMeta sharedGameMeta, GameMetaData gameMetaData)
		{
			// The container must be initialised before Show, because Show writes into the texture
			// that Init creates.
			_container.Init(this);
			_container.Show(gameMetaData.asset.AssetData.background);

			_header.Initialize(sharedGameMeta.title,
							   sharedGameMeta.author,
							   sharedGameMeta.playCount,
							   sharedGameMeta.coordinate);

			_console.Init(this);

			_cartridgeAnimation.Init(this, _soundManager, sharedGameMeta, gameMetaData);

			_screenshots.Init(this, gameMetaData, sharedGameMeta);

			//setup cartridge art
			_cartridgeAnimation.SetCartridgeStyles(new CartridgeOptions(gameMetaData));

			//wire up button apis
			_playButton.Init(OnPowerPressed);
			// The visible play button and the invisible button over the cartridge both start the
			// power sequence.
			_cartridgeInvisibleButton.Init(OnPowerPressed);
			_cancelButton.Init(OnResetPressed);
			SetupUIForUserType(sharedGameMeta.gameOwnerId);

			//set end flag toggle
			var endFlags = gameMetaData.asset.GetEndFlags();
			// The toggle is on when the game has at least one end flag.
			_hasEndFlag.isOn = endFlags.Count > 0;
		}

		private void SetupUIForUserType(string gameOwnerId)
		{
			bool isLoggedIn = UserSessionPrefs.HasActiveSession();
			// With no active user the right side is null, so only a null owner id counts as the
			// user's own game.
			bool isYourGame = gameOwnerId == UserSessionPrefs.ActiveUser?._id;

			SetupDynamicUserComponents(isLoggedIn, isYourGame);
		}

		/// <summary>
		/// Shows each action by toggling its button's parent object. A logged-in owner sees
		/// unpublish and share; another logged-in user sees report, share and favorite. A
		/// logged-out user with a non-null owner id sees report and share. Share is shown and wired
		/// in every case.
		/// </summary>
		private void SetupDynamicUserComponents(bool isLoggedIn, bool isYourGame)
		{
			_unpublishGameButton.transform.parent.gameObject.SetActive(isLoggedIn && isYourGame);
			_reportButton.transform.parent.gameObject.SetActive(!isYourGame);
			_shareButton.transform.parent.gameObject.SetActive(true);
			_favoriteButton.transform.parent.gameObject.SetActive(isLoggedIn && !isYourGame);

			_shareButton.Init(OnSharePressed);

			if (isLoggedIn && isYourGame)
			{
				_unpublishGameButton.Init(OnGameUnpublishPressed);
			}

			if (isLoggedIn && !isYourGame)
			{
				_favoriteButton.Init(OnFavoriteButtonPressed);
				_reportButton.Init(OnGameReportPressed);
			}
			else if (!isLoggedIn)
			{
				_reportButton.Init(OnGameReportPressed);
			}
		}

		/// <summary>
		/// Clears the current meta, hides the background and clears the screenshots and favorite.
		/// Header, console and button handlers keep their state.
		/// </summary>
		public void Hide()
		{
			_currentSharedGameMeta = null;
			_container.Hide();
			_screenshots.Clear();
			_favorite.Clear();
		}

		public void OnBackgroundTapDismiss()
		{
			_controller.OnPlayInfoDismiss();
		}

		/// <summary>
		/// Swaps to the animated console and starts the cartridge animation. The animation's end
		/// event comes back through OnCartAnimationComplete, which asks the listener to start the
		/// game.
		/// </summary>
		public void OnPowerPressed()
		{
			_console.SwapConsoles(false, true);
			_cartridgeAnimation.Play();
		}

		/// <summary>
		/// Reset dismisses the whole panel, the same request as a background tap.
		/// </summary>
		public void OnResetPressed()
		{
			_controller.OnPlayInfoDismiss();
		}

		public void OnScreenshotSelected(int index)
		{
			_screenshots.CycleNextScreenshot(index);
		}

		public void OnCartAnimationComplete(SharedGameMeta sharedGameMeta, GameMetaData gameMetaData)
		{
			_controller.OnGamePlay(sharedGameMeta, gameMetaData);
		}

		private void OnGameReportPressed()
		{
			_componentContainer.SetActive(false);
			_gameReport.Init(this);
		}

		private void OnSharePressed()
		{
			_controller.OnShare(_currentSharedGameMeta);
		}

		private void OnFavoriteButtonPressed()
		{
			_favorite.HandleInteraction();
		}

		private void OnGameUnpublishPressed()
		{
			_componentContainer.SetActive(false);
			_gameUnpublishController.Init(this);
		}

		#region IGameReportListener
		/// <summary>
		/// Error responses and thrown ServerErrors are shown, and either way the dialog closes and
		/// the main content returns. Other exception types leave this method before
		/// OnGameReportCancel runs.
		/// </summary>
		public async Task OnGameReportSend(string reportText)
		{
			try
			{
				ServerResponse<bool> response = await _controller.OnGameReported(_currentSharedGameMeta._id, reportText);
				if (response.error != null)
				{
					HandleServerError(response.error);
				}
			}
			catch (ServerError error)
			{
				HandleServerError(error);
			}
			OnGameReportCancel();
		}

		public void OnGameReportCancel()
		{
			_componentContainer.SetActive(true);
			_gameReport.Hide();
		}
		#endregion

		#region IGameUnpublishListener
		public async Task OnGameUnpublish()
		{
			try
			{
				// Whatever the result, the panel is dismissed and the main content restored; a
				// server error is shown to the player.
				ServerResponse<bool> response = await _controller.OnGameUnpublished(_currentSharedGameMeta._id);
				if (response.error != null)
				{
					HandleServerError(response.error);
				}
			}
			catch (ServerError error)
			{
				HandleServerError(error);
			}
			// The panel is dismissed through the listener first; then the dialog is hidden and the
			// main content shown again.
			OnResetPressed();
			OnGameUnpublishCancel();
		}

		public void OnGameUnpublishCancel()
		{
			_componentContainer.SetActive(true);
			_gameUnpublishController.Hide();
		}
		#endregion

		private void SetupFavorite(HashSet<string> currentUserFavorites)
		{
			_favorite.Init(this, _currentSharedGameMeta._id, currentUserFavorites);
		}

		#region IContentContainerListener
		public Task OnViewClicked(ContentView view)
		{
			throw new NotImplementedException("OnViewClicked not implemented in PlayInfoController");
		}

		/// <summary>
		/// The favorite's look changes before the listener's call finishes, and interactivity
		/// returns only after that call completes.
		/// </summary>
		public async Task OnGameFavorited(string id)
		{
			_favorite.Activate();
			await _controller.OnGameFavorited(id);
			_favorite.ReEnableInteractivity();
		}

		public async Task OnGameUnFavorited(string id)
		{
			_favorite.DeActivate();
			await _controller.OnGameUnFavorited(id);
			_favorite.ReEnableInteractivity();
		}
		#endregion

		#region IHandleServerError
		/// <summary>
		/// Both handlers pass the error straight to the NotificationCenter's default server-error
		/// display.
		/// </summary>
		public void HandleServerError(ServerError error)
		{
			Notifications.DefaultServerErrorHandler(error);
		}

		public void HandleServerErrorWithMessage(ServerError error, string message)
		{
			Notifications.DefaultServerErrorHandlerWithMessage(error, message);
		}
		#endregion
	}
}
