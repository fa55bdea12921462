/*
 * Runs the share flow for a game: it loads the game to publish, or fetches an example game from
 * the server when there is none. It then takes the user through six steps (title, start point, end
 * flag, settings, tags, test) while keeping the footer, title tab and step menus in sync, and
 * finally uploads the game with its tags and a screenshot. CompleteStep moves on to the next step
 * until all six footer items are complete, and then DetermineShareworthiness switches the UI to
 * the ready state. _isReadyToShare and _hasShared decide whether step changes reset that state and
 * whether the footer follows them. Character, background and music choices are saved through
 * AssetManager as soon as they are picked.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class ShareFlowController : SceneController, IStepMenuListener, IStepItemListener, IShareButtonListener,
                                              IMusicLibraryListener, IHandleServerError
    {
        [SerializeField]
        private StepTitleTab _stepTitleTab;
        [SerializeField]
        private StepMenuController _stepMenuController;
        [SerializeField]
        private Footer _footer;
        [SerializeField]
        private UIInteractable _homeButton;
        [SerializeField]
        private UIInteractable _navButton;
        [SerializeField]
        private Transform _navMenuParent;
        private UINavMenu _navMenu;
        [SerializeField]
        private UINavMenu _navMenuPrefab;

        /// <summary>
        /// _isReadyToShare is set only by DetermineShareworthiness and cleared by ShowUIForStep.
        /// _hasShared is true from a successful share press until an upload error.
        /// </summary>
        private bool _isReadyToShare;
        private bool _hasShared;

        private AppStateManager _appStateManager;
        private PlayAndShareServices _playAndShareServices;

        private SoundManager _soundManager;
        /// <summary>
        /// When this is true, Start returns early and the fetch callback in AwakeInit shows the
        /// first step instead.
        /// </summary>
        private bool _isExample;
        private GameMetaData _currentGameMetaData;
        [SerializeField]
        private ByteArray _screenshotBuffer;
        
        public AudioClip SceneMusic { get; set; }
        /// <summary>
        /// The server id loaded when no game is queued for publishing.
        /// </summary>
        private string _exampleGame = "5c09640727598a2ccc3840e8";

        [SerializeField]
        private MusicLibrary _musicLibrary;
        public NotificationCenter Notifications { get { return NotificationCenter.Instance; } }
        public ServicesManager ServicesManager { get { return ServicesManager.Instance; } }

        protected override void AwakeInit()
        {
            base.AwakeInit();
            // Must come first, because _soundManager is passed to the music library just below.
            InitializeDependencies();

            _footer.Init(this, this);
            _musicLibrary.Init(this, _soundManager);

            _currentGameMetaData = _appStateManager.GetGameToPublish();
            if (_currentGameMetaData == null)
            {
                _isExample = true;
                // Example path: fetch the game, then its global music bundle. Any error goes to
                // HandleServerError, and in that case the menus are never initialized and no step
                // is shown.
                ServicesManager.DataService.GetGameById(_exampleGame,
                    serverGame =>
                    {
                        AssetMetaData<Game> metaData;
                        Game game;
                        serverGame.Split(out metaData, out game);
                        var gameMeta = metaData as GameMetaData;

                        ServicesManager.S3DataService.TryFetchMusicBundle(gameMeta.settings.GlobalMusic, (info, error) =>
                        {
                            if (error != null)
                            {
                                HandleServerError(error);
                                return;
                            }

                            foreach (var choice in gameMeta.asset.MusicTriggerTrackList)
                            {
                                // Trigger tracks are requested with a null callback, and the UI
                                // does not wait for them.
                                ServicesManager.S3DataService.TryFetchMusicBundle(choice, null);
                            }

                            _currentGameMetaData = gameMeta;
                            _stepMenuController.Init(this, _currentGameMetaData);
                            // The menus are initialized only after the main track has arrived, so
                            // no step UI exists before then.
                            ShowUIForStep(ShareFlowStep.GameTitle);
                        });
                    },
                    HandleServerError);
            }
            else
            {
                // Own-game path: all tracks are requested without waiting. The first step is shown
                // later in Start, after AwakeInit has initialized the menus.
                ServicesManager.S3DataService.FetchAllTracksForGame(_currentGameMetaData.settings.GlobalMusic, _currentGameMetaData.asset.MusicTriggerTrackList);
                _stepMenuController.Init(this, _currentGameMetaData);
            }
        }

        /// <summary>
        /// Any error response counts as not shared, and any response without an error counts as
        /// shared, whatever its data.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> IsGameShared()
        {
            ServerResponse<SharedGameMeta> response = await _playAndShareServices.Games.GetSharedGameMetaByServerGameId(_currentGameMetaData.serverId);

            if (response.error != null)
            {
                Debug.Log(response.error);
                return false;
            }

            return true;
        }

        private void InitializeDependencies()
        {
            _soundManager = SoundManager.Instance;
            _appStateManager = AppStateManager.Instance;
            _playAndShareServices = new PlayAndShareServices(ServicesManager.Instance.DataService);
            // The nav menu is created here, and OnEnable subscribes its Open method to the nav
            // button.
            _navMenu = Instantiate(_navMenuPrefab, _navMenuParent);
        }

        private void OnEnable()
        {
            _navButton.OnClick += _navMenu.Open;
        }

        private void OnDisable()
        {
            _navButton.OnClick -= _navMenu.Open;
        }

        private async System.Threading.Tasks.Task Start()
        {
            if (_isExample) return;

            ShowUIForStep(ShareFlowStep.GameTitle);
            SoundManager.Instance.PlayEditorMusic();
            CacheCurrentMusic();

            // Registers this scene with the scene manager in case it was loaded without being
            // recorded as current.
            if (BloxelsSceneManager.CurrentScene != SceneName.ShareFlow)
            {
                BloxelsSceneManager.Instance.ManuallySetCurrentScene(SceneName.ShareFlow);
            }

            // If it's published, show the UPDATE! on the launch step
            if (await DetermineIfAlreadyPublished())
            {
                // The server check runs after the first step is already showing, so the update
                // text can appear a moment later.
                _footer.shareButton.ShowAlreadyPublishedText();
                _stepMenuController.launchedMenu.ShowAlreadyPublishedUI();
            }
        }

        public void ShowUIForStep(ShareFlowStep step)
        {
            // Going back to any step after reaching the ready state drops that state: the footer
            // and title tab turn red again. Once a share has happened, this reset no longer
            // applies.
            if (_isReadyToShare && !_hasShared)
            {
                _footer.MarkAsNotReadyToShare();
                _stepTitleTab.MarkAsNotReadyToShare();
                _isReadyToShare = false;
            }

            _stepTitleTab.ShowTitleForStep(step);
            _stepMenuController.ActivateMenuForStep(step);
            // After sharing, the footer has been hidden and no longer follows the steps.
            if (!_hasShared) _footer.ActivateStepItem(step);

            // Making sure editor music restarts when leaving music library
            if (SoundManager.Instance.currentActiveMusic != SoundManager.Instance.editorMusic)
                SoundManager.Instance.PlayEditorMusic();
        }

        public void CompleteStep(ShareFlowStep step)
        {
            _footer.CompleteStepItem(step);

            // This runs after the footer item is marked, so the step just completed counts. If all
            // six are now complete, the switch below is skipped and the ReadyToLaunch menu stays
            // up.
            DetermineShareworthiness();

            if (!_isReadyToShare)
            {
                // Example: completing Settings while Tags is still open shows Tags. Completing
                // Test while an earlier step is open only jiggles the footer.
                switch (step)
                {
                    case ShareFlowStep.GameTitle:
                        ShowUIForStep(ShareFlowStep.StartPoint);
                        break;
                    case ShareFlowStep.StartPoint:
                        ShowUIForStep(ShareFlowStep.Endflag);
                        break;
                    case ShareFlowStep.Endflag:
                        ShowUIForStep(ShareFlowStep.Settings);
                        break;
                    case ShareFlowStep.Settings:
                        ShowUIForStep(ShareFlowStep.Tags);
                        break;
                    case ShareFlowStep.Tags:
                        ShowUIForStep(ShareFlowStep.Test);
                        break;
                    case ShareFlowStep.Test:
                        _footer.JiggleInactiveItems();
                        break;
                    case ShareFlowStep.ReadyToLaunch:
                        ShowUIForStep(ShareFlowStep.Launched);
                        break;
                    case ShareFlowStep.Launched:
                        break;
                }
            }
        }

        public void DetermineShareworthiness()
        {
            // All six footer items must be complete, in any order.
            if (_footer.gameTitleStepItem.isComplete && _footer.startPointStepItem.isComplete &&
                _footer.endFlagStepItem.isComplete && _footer.settingsStepItem.isComplete &&
                _footer.tagsStepItem.isComplete && _footer.testGameStepItem.isComplete)
            {
                _stepTitleTab.ShowTitleForStep(ShareFlowStep.ReadyToLaunch);
                _stepTitleTab.MarkAsReadyToShare();
                _stepMenuController.ActivateMenuForStep(ShareFlowStep.ReadyToLaunch);
                _footer.MarkAsReadyToShare();
                _isReadyToShare = true;
            }
            else
            {
                _isReadyToShare = false;
            }
        }

        public async System.Threading.Tasks.Task HandleSharePressed()
        {
            if (_isReadyToShare)
            {
                // The flag is set and the button disabled before awaiting, so the upload cannot be
                // started twice and ShowUIForStep does not reset the ready state meanwhile.
                _hasShared = true;
                _footer.shareButton.Disable();
                await LaunchGame();
            }
            else
            {
                _footer.JiggleInactiveItems();
            }
        }

        #region GameTitleMenu
        public string GetGameTitle()
        {
            return _currentGameMetaData.title;
        }

        public void SetGameTitle(string newTitle)
        {
            _currentGameMetaData.title = newTitle;
        }
        #endregion GameTitleMenu

        #region SettingsMenu
        public Character GetCharacter()
        {
            return _currentGameMetaData.character;
        }

        public Sprite GetCharacterTexture()
        {
            return SpriteProvider.Instance.SpawnFrame(_currentGameMetaData.character);
        }

        public Sprite GetBGTexture()
        {
            return SpriteProvider.Instance.SpawnBackgroundSprite(_currentGameMetaData.asset.AssetData.background);
        }

        public Sprite GetMusicTexture()
        {
            // The music track is looked up by the stored GlobalMusic byte used as an index.
            return _musicLibrary.Tracks[_currentGameMetaData.settings.GlobalMusic].sprite;
        }

        public Color GetCartridgeBGColor()
        {
            return _stepMenuController.gameTitleMenu.GetCartridgeBGColor();
        }

        public void DespawnCharacterSprite(Image characterImage)
        {
            SpriteProvider.Instance.DespawnFrame(characterImage);
        }

        public void DespawnBackgroundSprite(Image backgroundImage)
        {
            SpriteProvider.Instance.DespawnBackground(backgroundImage);
        }

        public byte GetMusicChoice()
        {
            return _currentGameMetaData.settings.GlobalMusic;
        }

        /// <summary>
        /// Only character and background views are handled. The view downloads its asset and then
        /// calls the matching On...Selected method. Any other view type throws
        /// NotImplementedException.
        /// </summary>
        private void ShareFlowController_OnViewSelected(ILibraryView view)
        {
            if (view is CharacterContentView)
            {
                (view as CharacterContentView).DownloadAsset(OnCharacterSelected);
                return;
            }
            if (view is BackgroundContentView)
            {
                (view as BackgroundContentView).DownloadAsset(OnBackgroundSelected);
                return;
            }
            throw new System.NotImplementedException("View select not implemented for type: " + view.GetType().Name);
        }

        #region ILibraryListener

        public void OnCharacterSelected(CharacterMetaData metaData)
        {
            var character = metaData.asset;
            // The character is written both to the metadata and to the game's asset data, and
            // saved before the four menus that show it are refreshed.
            _currentGameMetaData.character = character;
            _currentGameMetaData.asset.AssetData.character = character;
            AssetManager.Instance.Save(_currentGameMetaData);

            _stepMenuController.settingsMenu.DisplayCurrentCharacter();
            _stepMenuController.readyToLaunchMenu.UpdateCartridge();
            _stepMenuController.launchedMenu.DisplayCurrentCharacter();
            _stepMenuController.gameTitleMenu.DisplayCurrentCartridge();

            LibraryOverlay.Hide();
        }

        public void OnBackgroundSelected(BackgroundMetaData metaData)
        {
            var background = metaData.asset;
            // The background is saved immediately, and only the settings menu needs refreshing.
            _currentGameMetaData.asset.AssetData.background = background;
            AssetManager.Instance.Save(_currentGameMetaData);

            _stepMenuController.settingsMenu.DisplayCurrentBG();

            LibraryOverlay.Hide();
        }

        public void OnCharacterLibraryOpen()
        {
            LibraryOverlay.Show(AssetType.Character, ShareFlowController_OnViewSelected, null, LibraryOverlay.CurrentCategory, TapOverlayEffect.DarkenedGrayscale, Direction.Down);
        }

        public void OnBackgroundLibraryOpen()
        {
            LibraryOverlay.Show(AssetType.Background, ShareFlowController_OnViewSelected, null, LibraryOverlay.CurrentCategory, TapOverlayEffect.DarkenedGrayscale, Direction.Down);
        }
        #endregion ILibraryListener
        #endregion SettingsMenu

        #region EndflagMenu
        public Dictionary<IntPoint2D, Block> GetEndflags()
        {
            return _currentGameMetaData.asset.GetEndFlags();
        }
        #endregion EndflagMenu

        #region ReadyToLaunchMenu / LaunchedMenu

        /// <summary>
        /// If the share response has an error, it is reported and the flow stays ready to share
        /// again, before anything is hidden.
        /// </summary>
        private async System.Threading.Tasks.Task LaunchGame()
        {
            var sharedGame = await ShareGameToServer(_currentGameMetaData);
            if (sharedGame.error != null)
            {
                _hasShared = false;
                _footer.shareButton.Enable();
                HandleServerError(sharedGame.error);
                return;
            }
            // The rest runs only on success: the title tab hides and the footer tweens out of
            // view.
            _stepTitleTab.Hide();

            // User cannot go Back after this, but let's hide it anyways
            _footer.Hide().OnComplete(() =>
            {
                // The pre-launch and post-launch UI are swapped only when the footer tween
                // finishes, so the slide-out is visible first.
                _preLaunchUI.SetActive(false);
                _postLaunchUI.SetActive(true);

                ShowUIForStep(ShareFlowStep.Launched);
                // The launched menu receives the coordinate returned by the server for the shared
                // game.
                _stepMenuController.launchedMenu.ShowUIDelayed(sharedGame.data.coordinate);
            });
        }

        private async System.Threading.Tasks.Task<ServerResponse<SharedGameMeta>> ShareGameToServer(GameMetaData gameMetaData)
        {
            // The screenshot is rendered into the serialized _screenshotBuffer, with the player
            // start coordinate as an argument.
            var screenshot = gameMetaData.asset.CreatePlayAndShareScreenshot(_screenshotBuffer, new IntPoint2D(13, 13), gameMetaData.asset.playerStartCoordinate);
            // The tags come from whatever the tags menu holds at the moment of sharing.
            var tagsData = _stepMenuController.tagsMenu.GetTags();
            var request = new SharedGameRequest(null, gameMetaData.serverId, tagsData, screenshot);

            return await _playAndShareServices.Games.Share(request);
        }

        public void OnTrackSelected(TrackInfo trackInfo)
        {
            _musicLibrary.Hide();
            // The choice is saved at once, and the settings cover is updated from the selected
            // track's sprite.
            _currentGameMetaData.settings.SetMusic(trackInfo.choice);
            AssetManager.Instance.Save(_currentGameMetaData);
            _stepMenuController.settingsMenu.UpdateMusicCover(trackInfo.sprite);
        }

        public void OnTrackPreview(MusicLibraryItem libraryItem)
        {
            _musicLibrary.PreviewTrack(libraryItem);
        }

        public void OnStopPreview()
        {
            _musicLibrary.StopPreview();
        }

        public void OnMusicLibraryOpen()
        {
            _musicLibrary.Show();
        }
        #endregion ReadyToLaunchMenu / LaunchedMenu

        public void CacheCurrentMusic()
        {
            // Start calls this right after PlayEditorMusic, so it normally holds the editor music.
            SceneMusic = _soundManager.currentActiveMusic;
        }

        private void OnHomeClicked()
        {
            BloxelsSceneManager.Instance.GoTo(SceneName.Home);
        }

        /// <summary>
        /// On error, the message is logged and false is returned. Any successful response returns
        /// true, which makes Start show the update UI.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> DetermineIfAlreadyPublished()
        {
            ServerResponse<SharedGameMeta> response = await _playAndShareServices.Games.GetSharedGameMetaByServerGameId(_currentGameMetaData.serverId);

            if (response.error != null)
            {
                Debug.Log(response.error.message);
                return false;
            }

            return true;
        }

        public void HandleServerError(ServerError error)
        {
            // Errors are reported through the shared NotificationCenter instead of being handled
            // here.
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }

        /// <summary>
        /// Assigned in the inspector. LaunchGame hides the pre-launch UI and shows the post-launch
        /// UI after the footer leaves the screen.
        /// </summary>
        [SerializeField]
        private GameObject _preLaunchUI;
        [SerializeField]
        private GameObject _postLaunchUI;
    }
}
