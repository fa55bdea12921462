/*
 * Runs the home and login scene: a game plays in the background while login, registration and
 * purchase panels are layered over it. AwakeInit picks a starting game; later launches fetch
 * featured games, pick one at random, fetch its music bundles and then start it, and death, quit
 * and end-flag events restart or swap that game. At most one modal panel is tracked in
 * _currentPanel: each Instantiate method destroys the previous one, pauses gameplay and shows the
 * menu, and TryDestroyCurrentPanel undoes the pause and the login lock. The student and email
 * login paths end in CompleteLoginSetup, which creates the home nav, badge and user menu; OnLogout
 * destroys them. Update hides the menu while gameplay controls are in use and brings it back after
 * a short idle period.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using PelvaNix.Utilities;

using PelvaNix.Utilities.Input;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.EduWebservice;
using ServerData = PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Bloxels.FeaturedGameplay;

using Frame = PelvaNix.Bloxels.DataStructures.Frame;

namespace PelvaNix.Bloxels.Login
{
	/// <summary>
	/// Each panel is initialised with this controller as its listener, so panel buttons and inputs
	/// call the On methods below, which mostly forward to the component on _currentPanel through
	/// GetComponent.
	/// </summary>
	public class Controller : SceneController, IIntroListener, ILoginChoiceListener, IHelpListener, IClassCodeListener, IStudentSelectListener, IStudentPasswordListener, IEmailPasswordLoginListener, IClassroomSelectListener, IHomeNavListener, IAccountBadgeListener, IUserMenuListener, IArcadePanelListener, IRegisterPanelListener, IForgotPasswordPanelListener, IGameProvider, EduWebservice.IHandleServerError, IPurchaseListener
	{
		[Header("Prefabs")]
		[SerializeField] private GameObject _loginChoicePanelPrefab;
		[SerializeField] private GameObject _overlayContainer;

		[SerializeField] private GameObject _helpPanelPrefab;
		[SerializeField] private GameObject _classCodePanelPrefab;
		[SerializeField] private GameObject _studentSelectPanelPrefab;
		[SerializeField] private GameObject _studentPasswordPanelPrefab;
		[SerializeField] private GameObject _emailPasswordPanelPrefab;
		[SerializeField] private GameObject _classroomSelectPanelPrefab;
		[SerializeField] private GameObject _homeNavPrefab;
		[SerializeField] private GameObject _accountBadgePrefab;
		[SerializeField] private GameObject _userMenuPrefab;
		[SerializeField] private GameObject _arcadePanelPrefab;
		[SerializeField] private GameObject _registerPanelPrefab;
		[SerializeField] private GameObject _forgotPasswordPrefab;
		[SerializeField] private GameObject _guestMenuPrefab;
		/// <summary>
		/// Starts and completes the lifetime home account purchase, and is handed to the help and
		/// purchase panels.
		/// </summary>
		[SerializeField] private IAPManager _iapManager;
		[SerializeField] private GameObject _iapInterstitialPrefab;

		[Space]
		[Header("Wires")]
		[SerializeField] private LoginIntro _loginIntro;
		[SerializeField] private RectTransform _logo;
		[SerializeField] private UIInteractable _logoButton;
		[SerializeField] private GameObject _cover;
		[SerializeField] private FeaturedGameInfoDisplay _featuredGameInfo;
		
		[Space]
		[Header("Settings")]
		[SerializeField] private Vector2 _logoCentered;
		[SerializeField] private Vector2 _logoAnchored;
		[SerializeField] private Vector2 _logoNormalSize;
		[SerializeField] private Vector2 _logoAnchoredSize;

		[Space]
		[Header("Gameplay")]
		[SerializeField] private PlayAndShare.TitleScreenTransitionController _titleScreenController;
		[SerializeField] private GameplayController _gameplayController;
		[SerializeField] private Onboarding.GameplayDemoTransition _deathTransition;
		[SerializeField] private Onboarding.GameplayDemoTransition _gameCompleteTransition;
		[SerializeField] private AssetBoundsCache _boundsCache;
		[SerializeField] private UIInteractable _inputReceiver;
		[SerializeField] private ButtonInput _jumpInput;
		[SerializeField] private ButtonInput _pickupInput;
		[SerializeField] private ButtonInput _dropInput;
		[SerializeField] private ButtonInput _readStoryTextInput;
		[SerializeField] private ButtonInput _showStoryTextInput;
		[SerializeField] private DirectionalInput _directionalInput;
		/// <summary>
		/// Seconds without gameplay input before the menu reappears: input at Time.time 10 pushes
		/// _whenToShowMenu to 12.
		/// </summary>
		private float _interpolationPeriod = 2f;
		/// <summary>
		/// Built in AwakeInit from the five serialized buttons; UserUsingGameplayControls scans it
		/// every frame, so it must exist before the first Update.
		/// </summary>
		private ButtonInput[] _buttonInputs;
		
		/// <summary>
		/// Kept from the first featured fetch and reused when a game ends, without fetching again;
		/// stays null if that fetch failed.
		/// </summary>
		private SharedGameMeta[] _featuredGames;
		/// <summary>
		/// Starts at 0, so once menu swapping is allowed the first Update shows the menu unless
		/// gameplay input is active.
		/// </summary>
		private float _whenToShowMenu;
		private bool _showingMenu;

		private bool _doNotallowGameplayMenuSwap = true; //this is a preemptive flag because gameplay pauses aren't valid on the login scene on awake. Change to false when gameplay loads up and pauses
		/// <summary>
		/// Selected PIN field, -1 for none; OnInputFieldSelectNext cycles it through 0 to 3.
		/// </summary>
		private int _passwordInputIndex = -1;
		
		public GameObject LoginChoicePanelPrefab { get { return _loginChoicePanelPrefab; } }
		public GameObject OverlayContainer { get { return _overlayContainer; } }
		public GameObject HelpPanelPrefab { get { return _helpPanelPrefab; } }
		public GameObject ClassCodePanelPrefab { get { return _classCodePanelPrefab; } }
		public GameObject StudentSelectPanelPrefab { get { return _studentSelectPanelPrefab; } }
		public GameObject StudentPasswordPanelPrefab { get { return _studentPasswordPanelPrefab; } }
		public GameObject EmailPasswordPanelPrefab { get { return _emailPasswordPanelPrefab; } }
		public GameObject ClassroomSelectPanelPrefab { get { return _classroomSelectPanelPrefab; } }
		public GameObject HomeNavPrefab { get { return _homeNavPrefab; } }
		public GameObject AccountBadgePrefab { get { return _accountBadgePrefab; } }
		public GameObject UserMenuPrefab { get { return _userMenuPrefab; } }
		public GameObject ArcadePanelPrefab { get { return _arcadePanelPrefab; } }
		public GameObject RegisterPanelPrefab { get { return _registerPanelPrefab; } }
		public GameObject ForgotPasswordPrefab { get { return _forgotPasswordPrefab; } }
		public GameObject IapInterstitialPrefab { get { return _iapInterstitialPrefab; } }
		/// <summary>
		/// These accessors resolve their singleton on every call rather than caching it.
		/// </summary>
		public NotificationCenter Notifications { get { return SingletonComponent<NotificationCenter>.Instance; } }
		private ServicesManager _servicesManager { get { return SingletonComponent<ServicesManager>.Instance; } }
		private BloxelsSceneManager _sceneManager { get { return SingletonComponent<BloxelsSceneManager>.Instance; } }
		private SoundManager _soundManager { get { return SingletonComponent<SoundManager>.Instance; } }
		private GameState _gameState { get { return GameState.Instance; } }
		private PrefsManager Prefs { get { return PrefsManager.instance; } }

		/// <summary>
		/// The game in the background; the error paths of the featured fetch replay whatever is
		/// stored here.
		/// </summary>
		public GameMetaData GameMeta { get; private set; }
		/// <summary>
		/// Null until a featured game or the bundled fallback sets it; shown in the featured game
		/// info.
		/// </summary>
		public string CurrentAuthor { get; private set; }
		/// <summary>
		/// Makes CompleteLoginSetup run once per login, even when the recovery event and a login
		/// path both call it.
		/// </summary>
		public bool LoginComplete { get; private set; }
		/// <summary>
		/// Set by PauseGamePlay and cleared only by UnpauseGamePlay, so Resume is not called
		/// without a prior pause.
		/// </summary>
		public bool GameplayPaused { get; private set; }
		
		/// <summary>
		/// Each Instantiate method destroys the panel held here before storing the new one.
		/// </summary>
		private GameObject _currentPanel;
		public GameObject CurrentPanel { get { return _currentPanel; } }
		private HomeNav _homeNav;
		private HomeAccountBadge _userBadge;
		private EduUserMenu _userMenu;
		/// <summary>
		/// Set while a login request is in flight so repeated submits are ignored; cleared on login
		/// failure, on fetch errors, when a panel is destroyed, in CompleteLoginSetup and before
		/// classroom selection.
		/// </summary>
		private bool _blockLogin;

		private const string WEB_PURCHASE_URL = "https://shop.example/?jumpTo=buy";
		private const string HELP_URL = "http://register.example";
		private const string GUEST_TITLE = "Welcome";
		private const string GUEST_MESSAGE = "You are currently using Bloxels offline. Your work will be saved to this device only. Online features such as the Class Library, Asset Packs, and the Arcade are not available offline.";
		/// <summary>
		/// StopCoroutine with a string stops only coroutines started with that same string, so both
		/// calls use this name.
		/// </summary>
		private const string RESPAWN_ROUTINE_NAME = "RespawnRoutine";

		/// <summary>
		/// Order matters: GameMeta gets the bundled test game before SetupInitialHomeGame so the
		/// featured fetch's error paths have a game to replay.
		/// </summary>
		protected override void AwakeInit()
		{
			base.AwakeInit();
			
			// Brings the scene manager's current scene in line with this scene when it reports
			// another one.
			if(BloxelsSceneManager.CurrentScene != SceneName.Home)
			{
				_sceneManager.ManuallySetCurrentScene(SceneName.Home);
			}

			// The cover hides the scene until InitializeGameplay or the end of the title screen
			// turns it off.
			_cover.SetActive(true);
			
			_loginIntro.Init(this);
			_featuredGameInfo.Show(false, CurrentAuthor, true);

			GameMeta = DefaultAssets.GetNextTestGame();

			// Filled before SetupInitialHomeGame so the input array exists once gameplay and
			// Update start using it.
			_buttonInputs = new ButtonInput[] { _jumpInput, _pickupInput, _dropInput, _readStoryTextInput, _showStoryTextInput };
			SetupInitialHomeGame();
			
			// Handle first time lifetime home account purchase where they started a purchase but didn't complete registration
			if (UserSessionPrefs.ShouldCompleteTransaction())
			{
				FinishPurchaseLifetimeHomeAccount();
			}

			Notifications.TryNewInThisVersion();

			// The flag is cleared right away so it acts once; the store opens two seconds later
			// through WaitAndShowBuy.
			if(AppStateManager.WantsToJoinToday)
			{
				StartCoroutine(WaitAndShowBuy());
				AppStateManager.WantsToJoinToday = false;
			}
		}

		private IEnumerator WaitAndShowBuy()
		{
			yield return new WaitForSeconds(2f);
			OnPurchaseButtonClicked(PurchaseButtonType.PostGameSuggest);
		}

		/// <summary>
		/// Only after the player acknowledges the message is gameplay paused and the purchase flow
		/// resumed, with OnFinishPurchase receiving the result.
		/// </summary>
		public void FinishPurchaseLifetimeHomeAccount()
		{
			SingletonComponent<NotificationCenter>.Instance.ShowGenericMessage(true, "Uh oh!", "Looks like you haven't finished setting up your new account. Please complete registration to start using Bloxels",
				() => 
				{
					PauseGamePlay();
					_iapManager.FinishPurchaseLifetimeHomeAccount(OnFinishPurchase);
				});
		}

		/// <summary>
		/// The first launch plays the bundled game as the lobby and records that the app was
		/// opened; later launches restore a saved session, then fetch a featured game.
		/// </summary>
		private void SetupInitialHomeGame()
		{
			if(Prefs.HasOpenedApp)
			{
				if(UserSessionPrefs.HasActiveSession())
				{
					// Runs before the featured fetch, so the home nav is up while the game is
					// still loading.
					CompleteLoginSetup();
				}
				
				FetchAndPlayFeaturedGame();
			}
			else
			{
				GameMeta.title = "Lobby";
				InitializeGameplay(GameMeta, "Bloxels", "Lobby");
				Prefs.HasOpenedApp = true;
			}
		}
		
		private void Update()
		{
			// Escape works even while menu swapping is locked, because it is checked before the
			// early return below.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape destroys the panel and releases the login lock and pause.
				if(_currentPanel != null) //backout of any open panel, especially to get out of an accidental Buy screen
				{
					TryDestroyCurrentPanel();
				}
			}

			// Stays true until InitializeGameplay clears it, and is set again by the end flag, the
			// settings screen and the open user menu.
			if(_doNotallowGameplayMenuSwap)
			{
				return;
			}

			//backout of arrow keys
			if((_currentPanel == null && _userMenu == null) || _homeNav != null)
			{
				if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A)  || Input.GetKeyDown(KeyCode.S)  || Input.GetKeyDown(KeyCode.D))
				{
					OnOverlayTouched();
					return;
				}
			}

			// Any input resets the idle timer: with input at t=10 the menu hides and, with no
			// further input, shows again at t=12.
			if(UserUsingGameplayControls())
			{
				_whenToShowMenu = Time.time + _interpolationPeriod;
				if(_showingMenu)
				{
					_showingMenu = false;
					ShowMenuOptions(false);
				}
			}

			if(!_showingMenu && Time.time >= _whenToShowMenu)
			{
				_showingMenu = true;
				ShowMenuOptions(true);
			}
		}

		/// <summary>
		/// A displayed story text counts as use, so the menu stays hidden while the player reads.
		/// </summary>
		private bool UserUsingGameplayControls()
		{
			if(_gameplayController.StoryController.IsDisplayed)
			{
				return true;
			}

			if(_directionalInput.down || _directionalInput.up || _directionalInput.left || _directionalInput.right)
			{
				return true;
			}

			for(int i = 0; i < _buttonInputs.Length; i++)
			{
				var input = _buttonInputs[i];
				if(input.held || input.pressedThisFrame || input.releasedThisFrame)
				{
					return true;
				}
			}

			return false;
		}

		private void FetchAndPlayFeaturedGame()
		{
			// Asks for up to 20 featured games. An empty or null list plays the bundled lobby
			// game; an error replays the current GameMeta under the author "Bloxels" with its
			// display title.
			_servicesManager.DataService.GetFeaturedGames(string.Empty, 20, 
				(games) => 
				{
					_featuredGames = games;

					if(_featuredGames == null || _featuredGames.Length == 0)
					{
						GameMeta = DefaultAssets.GetNextTestGame();
						CurrentAuthor = "Bloxels";
						GameMeta.title = "Lobby";
						InitializeGameplay(GameMeta, "Bloxels", GameMeta.title);
						return;
					}
					
					LoadRandomFeaturedGame(_featuredGames);
				}, 
				(error) => 
				{
					InitializeGameplay(GameMeta, "Bloxels");
				});
		}

		private void LoadRandomFeaturedGame(SharedGameMeta[] metas)
		{
			// The int overload of Random.Range excludes the maximum, so the index runs 0 to
			// Length-1; both callers check that the array is not empty.
			var randomMeta = metas[Random.Range(0, metas.Length)];

			_servicesManager.DataService.GetFullGameById(randomMeta.sharedGame, 
				(result) =>
				{
					AssetMetaData<Game> metaData;
					Game game;
					result.Split(out metaData, out game);
					var gameMeta = metaData as GameMetaData;
					var trackList = gameMeta.asset.MusicTriggerTrackList;
					// Gameplay starts in the global music callback whatever err holds. Trigger
					// track bundles are requested without waiting, and GameMeta and CurrentAuthor
					// change only here, so a failure keeps the previous game.
					_servicesManager.S3DataService.TryFetchMusicBundle(gameMeta.settings.GlobalMusic, (info, err) =>
					{
						foreach(var track in trackList)
						{
							_servicesManager.S3DataService.TryFetchMusicBundle(track, null);
						}
						GameMeta = gameMeta;
						CurrentAuthor = randomMeta.author;
						InitializeGameplay();
					});
				}, 
				(error) => 
				{ 
					// Replays the previous GameMeta and CurrentAuthor, as no new game was stored.
					InitializeGameplay(); 
				});
		}
		
		/// <summary>
		/// Every start or restart of background gameplay goes through here; title falls back to the
		/// game's DisplayTitle. Clearing _doNotallowGameplayMenuSwap at the end turns on the menu
		/// logic in Update.
		/// </summary>
		private void InitializeGameplay(GameMetaData meta, string author, string title = null)
		{
			ExceptionHandler.LastKnownGameId = meta.ServerId;
			
			GameMeta = meta;
			title = title ?? GameMeta.DisplayTitle;
			
			_soundManager.PlayMusic(meta.settings.GlobalMusic);
			_gameplayController.Play(GameMeta);
			_gameplayController.ShowHUD(HUD.ElementType.GroupTopDownControls);
			// The game starts with its virtual controls hidden; the HUD shows again only when the
			// menu is hidden.
			DisplayVirtualControls(false);
			_featuredGameInfo.Init(title, author);
			if(_cover != null && _cover.gameObject.activeInHierarchy)
			{
				_cover.SetActive(false);
			}
			_doNotallowGameplayMenuSwap = false;
		}
		
		/// <summary>
		/// The parameterless form lets it be a UnityEvent listener on the death transition and a
		/// plain callback, always replaying the stored game and author.
		/// </summary>
		private void InitializeGameplay()
		{
			InitializeGameplay(GameMeta, CurrentAuthor);
		}
		
		/// <summary>
		/// Each subscription here is removed in OnDisable with the same method reference, so
		/// repeated enable and disable add no duplicate handlers.
		/// </summary>
		private void OnEnable()
		{
			_servicesManager.OnServiceManagerRecovery += CompleteLoginSetup;
			_servicesManager.OnServiceManagerRecoveryError += ServicesManager_HandleRecoveryError;
			_gameplayController.OnPlayerDeath += Gameplay_HandlePlayerDeath;
			_deathTransition.OnTransitionStart.AddListener(_gameplayController.PlayDeathJingle);
			// When the death transition covers the screen, the current game restarts from its
			// start and its music plays again.
			_deathTransition.OnCover.AddListener(InitializeGameplay);
			_deathTransition.OnCover.AddListener(StartGameplayMusic);
			_gameplayController.OnQuit.AddListener(Gameplay_HandleGameQuit);
			_gameState.OnEndScreen += Gameplay_HandleEndFlag;
			_titleScreenController.Panel.OnHideComplete += Gameplay_HandleTitleScreenComplete;
			_inputReceiver.OnClick += OnOverlayTouched;
			_logoButton.OnClick += HandleLogoClicked;
		}
		private void OnDisable()
		{
			_servicesManager.OnServiceManagerRecovery -= CompleteLoginSetup;
			_servicesManager.OnServiceManagerRecoveryError -= ServicesManager_HandleRecoveryError;
			_gameplayController.OnPlayerDeath -= Gameplay_HandlePlayerDeath;
			_deathTransition.OnTransitionStart.RemoveListener(_gameplayController.PlayDeathJingle);
			_deathTransition.OnCover.RemoveListener(InitializeGameplay);
			_deathTransition.OnCover.RemoveListener(StartGameplayMusic);
			_gameplayController.OnQuit.RemoveListener(Gameplay_HandleGameQuit);
			_gameState.OnEndScreen -= Gameplay_HandleEndFlag;
			_titleScreenController.Panel.OnHideComplete -= Gameplay_HandleTitleScreenComplete;
			_inputReceiver.OnClick -= OnOverlayTouched;
			_logoButton.OnClick -= HandleLogoClicked;
		}

		/// <summary>
		/// If the services fail to recover, the user is logged out.
		/// </summary>
		private void ServicesManager_HandleRecoveryError(ServerError error)
		{
			OnLogout();
		}

		private void DisplayVirtualControls(bool shouldDisplay)
		{
			if(shouldDisplay)
			{
				_gameplayController.ShowHUD();
			}
			else
			{
				_gameplayController.HideHUD();
			}
		}

		private void StartGameplayMusic()
		{
			_soundManager.PlayMusic(GameMeta.settings.GlobalMusic);
		}

		/// <summary>
		/// Stopping the named routine first means several deaths within 1.5 seconds lead to one
		/// checkpoint replay.
		/// </summary>
		private void Gameplay_HandlePlayerDeath()
		{
			if(_homeNav != null)
			{
				_homeNav.SaveSettings(); //auto-save any changes in the settings menu
			}
			
			_soundManager.StopLoopingSound();
			
			StopCoroutine(RESPAWN_ROUTINE_NAME);
			StartCoroutine(RESPAWN_ROUTINE_NAME);
		}

		IEnumerator RespawnRoutine()
		{
			yield return new WaitForSeconds(1.5f);
			_gameplayController.ReplayFromCheckpoint();
		}

		/// <summary>
		/// Quitting restarts the same background game rather than leaving it stopped.
		/// </summary>
		private void Gameplay_HandleGameQuit()
		{
			_gameplayController.Stop();
			_soundManager.StopLoopingSound();

			InitializeGameplay(GameMeta, CurrentAuthor);
		}

		/// <summary>
		/// On the end flag, menu swapping is locked and a dummy tween waits 4 seconds. Then the
		/// end-flag audio fades over about a second while the cover goes up and another random
		/// featured game is requested, or the bundled lobby game plays if no list is kept.
		/// </summary>
		private void Gameplay_HandleEndFlag(byte choice)
		{
			_doNotallowGameplayMenuSwap = true;
			// The tweened value is unused; the tween serves only as a 4 second timer.
			float tweenProgress = 0f;
			DOTween.To(()=> tweenProgress, x=> tweenProgress = x, 1f, 4f).OnComplete
			(delegate() 
				{ 
					// The true argument includes inactive children, so every end-flag audio source
					// fades.
					var endFlagSources = _gameplayController.EndFlagEffectsContainer.GetComponentsInChildren<AudioSource>(true);
					float volume = 1f;
					DOTween.To(()=> volume, x=> volume = x, 0f, 0.99f).OnUpdate
					(delegate() 
						{ 
							foreach (var endFlagSource in endFlagSources)
							{
								endFlagSource.volume = volume;
							}; 
						}
					);

					_cover.SetActive(true);
							
					_soundManager.StopLoopingSound();
					// Reuses the list fetched at startup; if that fetch failed or came back empty,
					// the bundled test game plays instead.
					if(_featuredGames == null || _featuredGames.Length == 0)
					{
						_gameplayController.Stop();
						GameMeta = DefaultAssets.GetNextTestGame();
						CurrentAuthor = "Bloxels";
						GameMeta.title = "Lobby";
						InitializeGameplay(GameMeta, "Bloxels", GameMeta.title);
						return;
					}
					LoadRandomFeaturedGame(_featuredGames);
					// The load is asynchronous, so gameplay stops here, and InitializeGameplay
					// plays the new game once its data and music arrive.
					_gameplayController.Stop();
				}
			);
		}

		/// <summary>
		/// GameplayPaused is set in both branches, so a later UnpauseGamePlay pairs with this call.
		/// </summary>
		public void PauseGamePlay()
		{
			if(_gameplayController == null)
			{
				ExceptionHandler.Instance.PreemptiveReport($"1.7 Controller InstantiatePanel but gameplay controller is null");
			}
			else
			{
				_gameplayController?.Pause();
			}
			
			GameplayPaused = true;
		}

		/// <summary>
		/// Only the first call after a pause resumes; further calls do nothing.
		/// </summary>
		public void UnpauseGamePlay()
		{
			if(GameplayPaused)
			{
				GameplayPaused = false;
				_gameplayController.Resume();
			}
		}

		/// <summary>
		/// Destroying the panel also releases _blockLogin, so closing a panel mid-request lets a
		/// new login start.
		/// </summary>
		public void TryDestroyCurrentPanel()
		{
			if(_currentPanel != null)
			{
				UnpauseGamePlay();
				Destroy(_currentPanel);
				_currentPanel = null;
				_blockLogin = false;
			}
		}

		private void Gameplay_HandleTitleScreenComplete()
		{
			DisplayVirtualControls(false);
			if(_cover != null && _cover.gameObject.activeInHierarchy)
			{
				_cover.SetActive(false);
			}
		}

		private void HandleLogoClicked()
		{
			ShowMenuOptions(true);
		}

		/// <summary>
		/// Every panel opens over paused gameplay, with the menu shown: virtual controls hidden and
		/// the logo centered.
		/// </summary>
		private GameObject InstantiatePanel(GameObject panel, GameObject container)
		{
			PauseGamePlay();
			ShowMenuOptions(true);
			return Notifications.Popup(panel, container);
		}

		/// <summary>
		/// Same pattern as the other Instantiate methods: destroy the prior panel, pause, pop up
		/// the new one, init it with this controller.
		/// </summary>
		public void InstantiateLoginChoicePanel(GameObject panel, GameObject container)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<LoginChoicePanel>().Init(this);
		}

		public void OnEducatorLoginClicked()
		{
			InstantiateEmailLoginPanel(EmailPasswordPanelPrefab, OverlayContainer, true);
		}

		public void OnHelpClicked()
		{
			InstantiateHelpPanel(HelpPanelPrefab, OverlayContainer);
		}

		public void OnLoginChoicePanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void OnLoginClicked()
		{
			// Clearing LoginComplete lets CompleteLoginSetup run again for the login that follows.
			LoginComplete = false;
			InstantiateLoginChoicePanel(LoginChoicePanelPrefab, OverlayContainer);
		}

		public void OnArcadeClicked()
		{
			// Offline service or guest session gets the guest notice instead of the arcade.
			if(_servicesManager.DataService == _servicesManager.OfflineService || UserSessionPrefs.IsGuest)
			{
				Notifications.ShowGuestPopup();
			}
			else
			{
				InstantiateArcadePanel(ArcadePanelPrefab, OverlayContainer);
			}
		}

		public void OnPanelSignUpClicked()
		{
			InstantiateHelpPanel(HelpPanelPrefab, OverlayContainer);
		}

		public void OnPersonalLoginClicked()
		{
			InstantiateEmailLoginPanel(EmailPasswordPanelPrefab, OverlayContainer, false);
		}

		public void OnSignUpClicked()
		{
			InstantiateHelpPanel(HelpPanelPrefab, OverlayContainer);
		}

		public void OnStudentLoginClicked()
		{
			InstantiateClassCodePanel(ClassCodePanelPrefab, OverlayContainer);
		}

		public void InstantiateHelpPanel(GameObject panel, GameObject container)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<HelpPanel>().Init(this, _iapManager);
		}

		public void OnHelpPanelDismiss()
		{
			TryDestroyCurrentPanel();
		}
		
		/// <summary>
		/// Opens the web store page and records a StoreOpened analytics event with platform and
		/// button type.
		/// </summary>
		public void OnPurchaseButtonClicked(PurchaseButtonType buttonType)
		{
			Application.OpenURL(WEB_PURCHASE_URL);
						
			AnalyticsEvent.StoreOpened(UnityEngine.Analytics.StoreType.Premium, new Dictionary<string, object>()
			{
				{"application_platform", Application.platform},
				{"purchase_button_type", buttonType},
			});
		}

		/// <summary>
		/// A result message is shown; only on success, and after it is dismissed, does the app log
		/// in with the credentials from the purchase.
		/// </summary>
		public void OnFinishPurchase(bool success, PurchaseFailureReason status, string message, string email, string password)
		{
			Debug.Log($"<color=cyan>Buy finished with status: {success}:{status} and message: {message}</color>");
			
			SingletonComponent<NotificationCenter>.Instance.ShowPurchaseResultMessage(success, IAPManager.BloxelsProduct.LIFETIME_HOME_ACCOUNT, status, message, 
				() =>
				{
					if (success)
					{
						Login(email, password, OnEmailPasswordLoginResponse);
					}
				});
		}

		public void OnMathInputComplete(string attemptString)
		{
			_currentPanel.GetComponent<HelpPanel>().TryAnswer(attemptString);
		}

		/// <summary>
		/// Hides the captcha, then opens the help page in the browser.
		/// </summary>
		public void OnGoButtonClicked()
		{
			_currentPanel.GetComponent<HelpPanel>().HideCaptcha();
			Application.OpenURL(HELP_URL);
		}

		public void InstantiateClassCodePanel(GameObject panel, GameObject container)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<ClassCodePanel>().Init(this);
		}

		public void OnClassCodePanelBack()
		{
			InstantiateLoginChoicePanel(LoginChoicePanelPrefab, OverlayContainer);
		}

		public void OnClassCodePanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void OnClassCodeInput(string codeString)
		{
			_currentPanel.GetComponent<ClassCodePanel>().TryAnswer(codeString);
		}

		/// <summary>
		/// Non-guests try to go online first; GoOnline returns false when it makes no attempt, and
		/// then the code is tried at once. The callback ignores the success flag, so the code is
		/// tried either way.
		/// </summary>
		public void OnClassCodeSubmit(string classCode)
		{
			if(!UserSessionPrefs.IsGuest)
			{
				//attempt to restore web services, test manageDevice internet service
				bool didTry = _servicesManager.GoOnline((success) =>
				{
					TryClassCode(classCode);
				});

				if(!didTry)
				{
					TryClassCode(classCode);
				}
			}
			else
			{
				TryClassCode(classCode);
			}
		}

		/// <summary>
		/// The error handler comes from the panel current when this runs, so that must still be the
		/// class code panel. On success the classroom is saved and student selection opens.
		/// </summary>
		private void TryClassCode(string classCode)
		{
			_servicesManager.DataService.GetClassroomByCode(classCode, 
				(classroom) => 
				{
					UserSessionPrefs.SerializeClassroom(classroom);
					InstantiateStudentSelectPanel(StudentSelectPanelPrefab, OverlayContainer, classroom);
				}, 
				_currentPanel.GetComponent<ClassCodePanel>().HandleServerError);
		}

		public void InstantiateStudentSelectPanel(GameObject panel, GameObject container, Classroom classroom)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<StudentSelectPanel>().Init(this, classroom);
		}

		public void OnStudentSelectPanelBack()
		{
			InstantiateClassCodePanel(ClassCodePanelPrefab, OverlayContainer);
		}

		public void OnStudentSelectPanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void OnStudentSelected(StudentSelectItem item)
		{
			_currentPanel.GetComponent<StudentSelectPanel>().SetStudentSelection(item);
		}

		/// <summary>
		/// A null status response does nothing. Otherwise the PIN index resets and the password
		/// panel opens, in set-password mode when the app status is "outdated".
		/// </summary>
		public void OnStudentSelectNextClicked(StudentSelectItem item)
		{
			_servicesManager.DataService.GetUserSecurityStatus(item.Student._id, 
			(securityStatusResponse) =>
			{
				if(securityStatusResponse != null)
				{
					_passwordInputIndex = -1; //reset
					bool shouldSetPassword = securityStatusResponse.status.app == "outdated";
					InstantiateStudentPasswordPanel(StudentPasswordPanelPrefab, OverlayContainer, item.Student, shouldSetPassword);
				}
			}, 
			(error) => 
			{
				HandleServerErrorWithMessage(error, "There was a problem loading your user data. Please try again or restart the app if the problem continues");
			});
		}

		public void HandleServerError(ServerError error)
		{
			Notifications.DefaultServerErrorHandler(error); 
		}

		public void HandleServerErrorWithMessage(ServerError error, string message)
		{
			Notifications.DefaultServerErrorHandlerWithMessage(error, message);
		}

		public void InstantiateStudentPasswordPanel(GameObject panel, GameObject container, UserMeta userMeta, bool shouldSetPassword)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<StudentPasswordPanel>().Init(this, userMeta, shouldSetPassword);
		}

		public void OnNumberPadInput(int value)
		{
			_currentPanel.GetComponent<StudentPasswordPanel>().SetActiveInputValue(value);
		}

		public void OnInputFieldSelect(int index)
		{
			_passwordInputIndex = index;
			_currentPanel.GetComponent<StudentPasswordPanel>().SelectInput(_passwordInputIndex);
		}

		/// <summary>
		/// Wraps to the first field: from 3 the index becomes 4 and resets to 0; from -1 it becomes
		/// 0.
		/// </summary>
		public void OnInputFieldSelectNext()
		{
			if(++_passwordInputIndex >= 4)
			{
				_passwordInputIndex = 0;
			}

			_currentPanel.GetComponent<StudentPasswordPanel>().SelectInput(_passwordInputIndex);
		}

		/// <summary>
		/// Once the new PIN is saved, the student logs in with it at once.
		/// </summary>
		public void OnStudentPasswordCreate(string pin, UserMeta userMeta)
		{
			_servicesManager.DataService.SetStudentPassword(userMeta._id, pin, 
				() =>
				{
					OnStudentPasswordSubmit(pin, userMeta);
				}, 
				(error) =>
				{
					HandleServerErrorWithMessage(error, "There was a problem setting your password. You can try again or restart the app if the problem continues\nError : " + error.message);
				});
		}

		/// <summary>
		/// Student login uses the class code saved during class selection; the error path releases
		/// the lock and shows the error on the password panel.
		/// </summary>
		public void OnStudentPasswordSubmit(string pin, UserMeta userMeta)
		{
			if(!_blockLogin)
			{
				_blockLogin = true;
				_servicesManager.DataService.LoginStudent(userMeta.username, pin, UserSessionPrefs.ClassCode, true, 
					OnLoginResponse, 
					(error) => 
					{
						_blockLogin = false;
						_currentPanel.GetComponent<StudentPasswordPanel>().HandleServerError(error);
					});
			}
		}

		/// <summary>
		/// A success fetches the full user record; a failure releases the lock and shows the
		/// default error.
		/// </summary>
		private void OnLoginResponse(LoginResponse response)
		{
			if(response.success)
			{
				var userId = response.securityInfo.user;
				_servicesManager.DataService.GetUserById(userId, OnStudentFetchSuccess, HandleServerError);
			}
			else
			{
				_blockLogin = false;
				HandleServerError(response.serverError);
			}
		}

		/// <summary>
		/// Saves the user and student role and saves the stored classroom again, then starts
		/// session services before closing the panel and finishing login.
		/// </summary>
		private void OnStudentFetchSuccess(User student)
		{
			UserSessionPrefs.SerializeUserSession(student);
			UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Student);
			UserSessionPrefs.SerializeClassroom(UserSessionPrefs.Classroom);
			
			_servicesManager.InitializeForSession();
			
			TryDestroyCurrentPanel();
			CompleteLoginSetup();
		}

		public void OnPasswordPanelBackPressed()
		{
			InstantiateStudentSelectPanel(StudentSelectPanelPrefab, OverlayContainer, UserSessionPrefs.Classroom);
		}

		public void OnPasswordPanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void InstantiateEmailLoginPanel(GameObject panel, GameObject container, bool isEducator)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<EmailLoginPanel>().Init(this, isEducator);
		}

		/// <summary>
		/// Drops any loading panel and opens the non-educator email panel with the email already
		/// filled in.
		/// </summary>
		public void PromptLogin(string email)
		{
			Notifications.RemoveLoadingPanel();
			InstantiateEmailLoginPanel(EmailPasswordPanelPrefab, OverlayContainer, false);
			_currentPanel.GetComponent<EmailLoginPanel>().PopulateEmail(email);
			
		}

		public void OnEmailLoginDismissClicked()
		{
			TryDestroyCurrentPanel();
		}

		public void OnEmailLoginBackClicked()
		{
			InstantiateLoginChoicePanel(LoginChoicePanelPrefab, OverlayContainer);
		}

		/// <summary>
		/// Both the email and password fields call TryAnswer when done, so either one can submit
		/// the form.
		/// </summary>
		public void OnEmailInputComplete(string s)
		{
			_currentPanel.GetComponent<EmailLoginPanel>().TryAnswer();
		}

		public void OnPasswordInputComplete(string s)
		{
			_currentPanel.GetComponent<EmailLoginPanel>().TryAnswer();
		}

		public void OnForgotPasswordClicked(bool isEducator)
		{
			InstantiateForgotPassword(ForgotPasswordPrefab, OverlayContainer, isEducator);
		}

		public void OnEmailLoginSubmit(string email, string password)
		{
			Login(email, password, OnEmailPasswordLoginResponse);
		}

		/// <summary>
		/// Guarded by _blockLogin: while a request is in flight, a call is ignored and its callback
		/// never runs. On success the role string is saved (unknown roles become guest), the token
		/// is stored and the lock stays set; on error the lock is released and the session cleared.
		/// </summary>
		private void Login(string email, string password, System.Action<LoginResponse> callback)
		{
			if(!_blockLogin)
			{
				_blockLogin = true;
				_servicesManager.DataService.LoginEmailAndPassword(email, password,
					(response) =>
					{
						switch(response.role)
						{
							case "student":
								UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Student);
								break;
							case "educator":
								UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Educator);
								break;
							case "consumer":
								UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Consumer);
								break;
							case "guest":
								UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
								break;
							default:
								Debug.LogWarning("No role returned from login, defaulting to guest");
								UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
								break;
						}
						
						UserSessionPrefs.SerializeSecretKey(response.token);
						// Success and failure both reach the caller as a LoginResponse, so one
						// callback handles both.
						callback(new LoginResponse()
						{
							success = true,
							serverError = null,
							securityInfo = response,
						});
					}, 
					(e) =>
					{
						_blockLogin = false;
						UserSessionPrefs.Logout();
						callback(new LoginResponse()
						{
							success = false,
							serverError = e,
							securityInfo = null,
						});
					});
			}
		}

		/// <summary>
		/// Routes a login by role. Educator and consumer roles read from saved prefs fetch the
		/// user; a "guest" response builds a local guest user; any other role, a student by email
		/// for example, is rejected with the lock released and the session cleared.
		/// </summary>
		private void OnEmailPasswordLoginResponse(LoginResponse response)
		{
			if(response.success)
			{
				var userId = response.securityInfo.user;

				if(UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator)
				{
					_servicesManager.DataService.GetUserById(userId, 
						(user) =>
						{
							OnTeacherFetched(user);
						}, 
						HandleEmailLoginFetchError);
				}
				else if(UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer)
				{
					_servicesManager.DataService.GetUserById(userId, 
						(user) =>
						{
							OnConsumerFetched(user);
						}, 
						HandleEmailLoginFetchError);
				}
				else if(response.securityInfo.role == "guest")
				{
					Frame defaultCharacterFrame;
					// The guest avatar is the first non-empty frame of the default character.
					DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyFrame(out defaultCharacterFrame);
					var guestUser = User.CreateGuest(userId, "Guest", "guest@studio.example", defaultCharacterFrame);

					SetGuestSession(guestUser);
				}
				else
				{
					_blockLogin = false;
					UserSessionPrefs.Logout();
					_currentPanel.GetComponent<EmailLoginPanel>().DisplayError("This account type cannot log in here");
				}
			}
			else
			{
				_currentPanel.GetComponent<EmailLoginPanel>().HandleServerError(response.serverError);
			}
		}

		/// <summary>
		/// An educator with no classrooms cannot log in: the lock is released, the session cleared
		/// and the panel shows why.
		/// </summary>
		private void OnTeacherFetched(User teacher)
		{
			if(teacher.classrooms.Length < 1)
			{
				_blockLogin = false;
				_currentPanel.GetComponent<EmailLoginPanel>().DisplayError("Create a class in the EDU Hub before you log in");
				UserSessionPrefs.Logout();
				return;
			}
			
			SetTeacherSession(teacher);
		}

		public void OnConsumerFetched(User consumer)
		{
			SetConsumerSession(consumer);
		}

		/// <summary>
		/// Switches to the offline service, then logs in. A success takes the usual route; a
		/// failure goes back online and reports the health check, with the login error message if
		/// that also fails.
		/// </summary>
		public void TryGuestLogin(string email, string password)
		{
			Debug.Log("Going to try Guest mode");
			_servicesManager.GoOffline();

			Login(email, password, response =>
			{
				if(response.success)
				{
					OnEmailPasswordLoginResponse(response);
				}
				else
				{
					_servicesManager.GoOnline(success =>
					                          {
						                          if(success)
						                          {
							                          Notifications.HandleInternetHealthCheck(true, null);
						                          }
						                          else
						                          {
							                          Notifications.HandleInternetHealthCheck(false, response.serverError.message);
						                          }
					                          });
				}
			});
		}

		/// <summary>
		/// Logs in only once the connection is back; a failed reconnect does nothing further here.
		/// </summary>
		public void TryReconnectingToWebAndLogin(string email, string password)
		{
			Debug.Log("Going to try reconnecting to ONLINE mode");

			_servicesManager.GoOnline(success =>
			                          {
				                          if(success)
				                          {
					                          Login(email, password, OnEmailPasswordLoginResponse);
				                          }
			                          });
		}

		/// <summary>
		/// The lock is released when the second fetch succeeds, just before classroom selection;
		/// session services start only after a classroom is picked.
		/// </summary>
		private void SetTeacherSession(User teacher)
		{
			UserSessionPrefs.SerializeUserSession(teacher);
			UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Educator);

			//need to fetch the full teacher object here because the classrooms on the user response classes off the user object's UserMeta in formation
			_servicesManager.DataService.GetUserById(teacher._id, 
				(educator) =>
				{
					_blockLogin = false;
					InstantiateClassroomSelectPanel(ClassroomSelectPanelPrefab, OverlayContainer, educator);
				},
				HandleEmailLoginFetchError);
		}

		/// <summary>
		/// A user fetch after a successful email login failed: the lock is released so the panel
		/// takes the next submit, and the panel shows the error.
		/// </summary>
		private void HandleEmailLoginFetchError(ServerError error)
		{
			_blockLogin = false;
			_currentPanel.GetComponent<EmailLoginPanel>().HandleServerError(error);
		}

		private void SetConsumerSession(User consumer)
		{
			UserSessionPrefs.SerializeUserSession(consumer);
			UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Consumer);
			
			_servicesManager.InitializeForSession();
			CompleteLoginSetup();
		}

		/// <summary>
		/// Guest sessions skip InitializeForSession; login completes only when the guest notice is
		/// dismissed.
		/// </summary>
		private void SetGuestSession(User guest)
		{
			UserSessionPrefs.SerializeUserSession(guest);
			UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);

			ShowGuestPopup();
		}

		private void ShowGuestPopup()
		{
			var guestPopup = SingletonComponent<NotificationCenter>.Instance.Popup(_guestMenuPrefab);
			guestPopup.GetComponent<UINotificationAlert>().Initialize(GUEST_TITLE, GUEST_MESSAGE, () =>
			{
				Destroy(guestPopup);
				CompleteLoginSetup();
			});
		}

		/// <summary>
		/// Returns at once if login already completed, so analytics records one event per login.
		/// Each of the three instantiations below returns early if its object already exists.
		/// </summary>
		private void CompleteLoginSetup()
		{
			if(LoginComplete)
			{
				return;
			}

			AnalyticsManager.LoginEvent(UserSessionPrefs.Role);
			
			LoginComplete = true;
			_blockLogin = false;
			TryDestroyCurrentPanel();
			_loginIntro.HideInteractableItems();
			
			InstantiateHomeNav(HomeNavPrefab, OverlayContainer);
			InstantiateAccountBadge(AccountBadgePrefab, OverlayContainer);
			InstantiateUserMenu(UserMenuPrefab, OverlayContainer);
			
			Notifications.RemoveLoadingPanel();
		}

		public void InstantiateClassroomSelectPanel(GameObject panel, GameObject container, User educator)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<ClassroomSelectPanel>().Init(this, educator);
		}

		public void OnClassroomSelectPanelBack()
		{
			InstantiateEmailLoginPanel(EmailPasswordPanelPrefab, OverlayContainer, true);
		}

		public void OnClassroomSelectPanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void OnClassroomSelected(ClassroomSelectItem item)
		{
			_currentPanel.GetComponent<ClassroomSelectPanel>().SetClassroomSelection(item);
		}

		/// <summary>
		/// The chosen classroom is saved before session services start, then login completes.
		/// </summary>
		public void OnClassroomSelectNextClicked(ClassroomSelectItem item)
		{
			UserSessionPrefs.SerializeClassroom(item.Classroom);

			_servicesManager.InitializeForSession();

			CompleteLoginSetup();
		}

		public void InstantiateHomeNav(GameObject panel, GameObject container)
		{
			// The current panel is destroyed even when the nav already exists and no new nav is
			// made.
			TryDestroyCurrentPanel();
			if(_homeNav != null)
			{
				return;
			}
			var navGO = GameObject.Instantiate(panel, container.transform);
			_homeNav = navGO.GetComponent<HomeNav>();
			_homeNav.Init(this);
			_homeNav.Open();
		}

		public void OnOverlayTouched()
		{
			ShowMenuOptions(false);
		}

		/// <summary>
		/// One flag drives both states. Showing hides the virtual controls and featured info,
		/// centers the logo and shows the nav buttons, or the intro items before login; hiding does
		/// the reverse.
		/// </summary>
		private void ShowMenuOptions(bool shouldShow)
		{
			DisplayVirtualControls(!shouldShow);
			AnchorLogo(!shouldShow);
			_featuredGameInfo.Show(!shouldShow, CurrentAuthor, false);
				
			if(_homeNav != null)
			{
				_homeNav.ShowButtons(shouldShow);
			}
			else
			{
				_loginIntro.ShowInteractableItems(shouldShow);
			}
		}

		/// <summary>
		/// Both logo tweens take 0.2 seconds; the anchored pair is used while the menu is hidden.
		/// </summary>
		private void AnchorLogo(bool shouldAnchor)
		{
			if(shouldAnchor)
			{
				_logo.DOAnchorPos(_logoAnchored, 0.2f);
				_logo.DOScale(_logoAnchoredSize, 0.2f);
			}
			else
			{
				_logo.DOAnchorPos(_logoCentered, 0.2f);
				_logo.DOScale(_logoNormalSize, 0.2f);
			}
		}

		/// <summary>
		/// Cover, panel removal and stopped gameplay come before the scene change so nothing runs
		/// during the switch.
		/// </summary>
		public void OnBuilderButtonClicked()
		{
			_cover.SetActive(true);
			TryDestroyCurrentPanel();
			_gameplayController.Stop();
			_sceneManager.GoTo(SceneName.EditorLayout);
		}

		public void OnArcadeButtonClicked()
		{
			// Same guard as OnArcadeClicked: offline or guest sessions get the guest notice and
			// stay in this scene.
			if(_servicesManager.DataService == _servicesManager.OfflineService || UserSessionPrefs.IsGuest)
			{
				Notifications.ShowGuestPopup();
			}
			else
			{
				_cover.SetActive(true);
				TryDestroyCurrentPanel();
				_gameplayController.Stop();
				_sceneManager.GoTo(SceneName.PlayAndShare);
			}
		}

		/// <summary>
		/// Pauses the controller directly, not through PauseGamePlay, so GameplayPaused stays as it
		/// was; OnSettingsSaveClicked undoes this pair.
		/// </summary>
		public void OnSettingsButtonClicked()
		{
			_homeNav.GetComponent<HomeNav>().OpenSettings();
			ShowMenuOptions(true);
			_doNotallowGameplayMenuSwap = true;
			_gameplayController.Pause();
		}

		public void OnSettingsSaveClicked()
		{
			_homeNav.GetComponent<HomeNav>().SaveSettings();
			_doNotallowGameplayMenuSwap = false;
			_gameplayController.Resume();
		}

		public void InstantiateAccountBadge(GameObject prefab, GameObject container)
		{
			TryDestroyCurrentPanel();
			if(_userBadge != null)
			{
				return;
			}
			
			var badgeGO = GameObject.Instantiate(prefab, container.transform);
			_userBadge = badgeGO.GetComponent<HomeAccountBadge>();
			_userBadge.Init(this);
		}

		public void OnBadgeClicked()
		{
			// The name falls back to an empty string when no user is active.
			_userMenu.Open(_userBadge.avatarImage.texture, UserSessionPrefs.ActiveUser?.username ?? string.Empty);
		}

		public void InstantiateUserMenu(GameObject prefab, GameObject container)
		{
			TryDestroyCurrentPanel();
			if(_userMenu != null)
			{
				return;
			}

			var menuGO = GameObject.Instantiate(prefab, container.transform);
			_userMenu = menuGO.GetComponent<EduUserMenu>();
			_userMenu.Init(this);
		}

		/// <summary>
		/// Menu swapping stays locked until OnUserMenuClose; badges are fetched only for an EDU
		/// session.
		/// </summary>
		public void OnUserMenuOpen()
		{
			_doNotallowGameplayMenuSwap = true;
			ShowMenuOptions(true);

			if(UserSessionPrefs.HasActiveEduSession())
			{
				_servicesManager.DataService.GetBadgesForUser(UserSessionPrefs.ClassCode, UserSessionPrefs.ActiveUser._id, 
					OnUserBadgesReceived, 
					OnUserBadgesError);
			}
		}

		/// <summary>
		/// A null or empty badge list leaves the saved user unchanged, but badge activation is
		/// still attempted.
		/// </summary>
		public void OnUserBadgesReceived(Badge[] badges)
		{
			if(badges != null && badges.Length > 0)
			{
				UserSessionPrefs.ActiveUser.UpdateBadges(badges);
				UserSessionPrefs.SerializeUserSession(UserSessionPrefs.ActiveUser);
			}
			
			_userMenu.BadgeController.TryActivateBadges();
		}

		public void OnUserBadgesError(ServerError error)
		{
			HandleServerError(error);
		}

		public void OnUserMenuClose()
		{
			_doNotallowGameplayMenuSwap = false;
		}

		/// <summary>
		/// Guests are cleared locally and the app goes back online; others ask the server to log
		/// out and only log its result. DestroyImmediate plus the nulled references let a later
		/// CompleteLoginSetup create the nav, badge and menu again.
		/// </summary>
		public void OnLogout()
		{
			LoginComplete = false;
			
			_doNotallowGameplayMenuSwap = false;

			//need to handle guest differently because they obviously can't call logout through the API
			if(UserSessionPrefs.IsGuest)
			{
				UserSessionPrefs.Logout();
				_servicesManager.GoOnline(null);
			}
			else
			{
				_servicesManager.DataService.LogoutUser(UserSessionPrefs.ClassCode, 
					() => { Debug.Log("Logged out"); }, 
					(error) => { Debug.Log("Logged out error"); });
			}

			if(_userBadge != null && _userBadge.gameObject != null)
			{
				DestroyImmediate(_userBadge.gameObject);
				_userBadge = null;
			}

			if(_homeNav != null && _homeNav.gameObject != null)
			{
				DestroyImmediate(_homeNav.gameObject);
				_homeNav = null;
			}

			if(_userMenu != null && _userMenu.gameObject != null)
			{
				DestroyImmediate(_userMenu.gameObject);
				_userMenu = null;
			}

			_loginIntro.ShowInteractableItems();
		}

		public void OnUpdateAccountInfo()
		{
			_userBadge.SetName(UserSessionPrefs.ActiveUser.username);
		}

		/// <summary>
		/// The badge image updates before the user check; with no active user, the user is told to
		/// log in again and nothing is saved. The avatar is stored locally only after the server
		/// save succeeds.
		/// </summary>
		public void OnUpdateAvatar(Texture texture, Frame frameToSave)
		{
			_userBadge.UpdateBadge(texture);

			if(UserSessionPrefs.ActiveUser == null)
			{
				Notifications.NotifyUserLogoutAndReturnHome();
				return;
			}
			
			_servicesManager.DataService.SaveAvatar(UserSessionPrefs.ActiveUser._id, frameToSave, 
			() =>
			{
				UserSessionPrefs.SerializeAvatar(frameToSave);
			}, 
			(error) => 
			{
				HandleServerErrorWithMessage(error, "There was an error saving your Avatar to your account. Please try again or logout & restart the app if the problem continues. \nError : " + error.message);
			});
		}

		public void OnArcadePanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		public void InstantiateArcadePanel(GameObject prefab, GameObject container)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(prefab, container);
			_currentPanel.GetComponent<ArcadePanel>().Init(this);
		}

		public void OnCodeInput(string s)
		{
			// The code is uppercased before the help panel checks it.
			_currentPanel.GetComponent<HelpPanel>().TryCodeString(s.ToUpperInvariant());
		}

		/// <summary>
		/// A valid activation code opens registration carrying that code; an invalid one shows the
		/// server message and error type on the help panel.
		/// </summary>
		public void OnCodeSubmit(string activationCode)
		{
			_servicesManager.DataService.CheckConsumerActivationCode(activationCode, 
			(gluCodeResponse) =>
			{
				InstantiateRegisterPanel(RegisterPanelPrefab, OverlayContainer, activationCode);
			},
			(error) => 
			{
				Debug.Log(error.error.type);
				_currentPanel.GetComponent<HelpPanel>().ShowCodeError(error.message, error.error.type);
			});
		}

		public void InstantiateRegisterPanel(GameObject panel, GameObject container, string code)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<RegisterPanel>().Init(this, code);
		}

		public void OnRegisterDismissClicked()
		{
			TryDestroyCurrentPanel();
		}

		public void OnRegisterBackClicked()
		{
			InstantiateHelpPanel(HelpPanelPrefab, OverlayContainer);
		}

		public void OnRegisterEmailInput(string s)
		{
			_currentPanel.GetComponent<RegisterPanel>().TryContinue();
		}

		public void OnRegisterUsernameInput(string s)
		{
			_currentPanel.GetComponent<RegisterPanel>().TryContinue();
		}

		public void OnRegisterPasswordInput(string s)
		{
			_currentPanel.GetComponent<RegisterPanel>().TryContinue();
		}

		public void OnRegisterPasswordInputAgain(string s)
		{
			_currentPanel.GetComponent<RegisterPanel>().TryContinue();
		}

		/// <summary>
		/// After registration succeeds, the panel shows success and logs in with the same email and
		/// password.
		/// </summary>
		public void OnRegisterSubmit(string username, string email, string password, string code)
		{
			_servicesManager.DataService.RegisterUser(username, email, password, code,
			(user) =>
			{
				_currentPanel.GetComponent<RegisterPanel>().ShowSuccess(true);
				Login(email, password, OnEmailPasswordLoginResponse);
			},
			(error) => 
			{
				Debug.Log(error.error.type);
				_currentPanel.GetComponent<RegisterPanel>().DisplayError(error.message);
			});
		}

		public void InstantiateForgotPassword(GameObject panel, GameObject container, bool isEducator)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<ForgotPasswordPanel>().Init(this, isEducator);
		}

		public void OnForgotPasswordDismissClicked()
		{
			TryDestroyCurrentPanel();
		}

		public void OnForgotPasswordBackClicked(bool isEductor)
		{
			InstantiateEmailLoginPanel(EmailPasswordPanelPrefab, OverlayContainer, isEductor);
		}

		public void OnForgotPasswordEmailInput(string value)
		{
			_currentPanel.GetComponent<ForgotPasswordPanel>().TryAnswer();
		}

		public void OnForgotPasswordSubmit(string email)
		{
			// Like TryClassCode, the error handler comes from the panel current when the request
			// is made.
			_servicesManager.DataService.RequestResetPassword(email, 
			() => 
			{
				_currentPanel.GetComponent<ForgotPasswordPanel>().SetSuccessText(email);
			}, 
			_currentPanel.GetComponent<ForgotPasswordPanel>().HandleServerError);
		}

		public void InstantiateIapPanel(GameObject panel, GameObject container)
		{
			TryDestroyCurrentPanel();
			_currentPanel = InstantiatePanel(panel, container);
			_currentPanel.GetComponent<IAPInterstitial>().Init(this, _iapManager);
		}


		public void OnIapPanelDismiss()
		{
			TryDestroyCurrentPanel();
		}

		/// <summary>
		/// Starts the purchase and records a StoreItemClick analytics event for the lifetime
		/// product.
		/// </summary>
		public void OnIapPurchaseClicked()
		{
			_iapManager.PurchaseLifetimeHomeAccount(OnFinishPurchase);
			AnalyticsEvent.StoreItemClick(UnityEngine.Analytics.StoreType.Premium, null, IAPManager.BloxelsProduct.LIFETIME_HOME_ACCOUNT.ToString(), new Dictionary<string, object>()
			{
				{"application_platform", Application.platform},
			});
		}

		public void OnIapMathInputComplete(string attemptString)
		{
			_currentPanel.GetComponent<IAPInterstitial>().TryAnswer(attemptString);
		}

		/// <summary>
		/// A store init failure is reported as PurchasingUnavailable with no credentials; with
		/// success false, no login follows.
		/// </summary>
		public void OnIAPInitError(string message)
		{
			OnFinishPurchase(false, PurchaseFailureReason.PurchasingUnavailable, message, null, null);
		}

		/// <summary>
		/// Starts the same purchase as OnIapPurchaseClicked but records no analytics event.
		/// </summary>
		public void OnConfirmIapPurchaseClicked()
		{
			_iapManager.PurchaseLifetimeHomeAccount(OnFinishPurchase);
		}

		public void OnRestorePurchasesClicked()
		{
		}
	}
}
