/*
 * Runs one arcade play session of a game chosen earlier. Start pulls the game and its shared
 * metadata from AppStateManager, asks the data service for the owner, and shows the title screen.
 * OnEnable wires gameplay events to two transitions. A player death plays the death transition,
 * whose cover moment replays from the checkpoint and restarts the music. Reaching the end flag
 * waits, fades the flag's audio and plays the completion transition, whose cover moment ends the
 * game. EndGame, reached by completing or quitting, stops play, counts the play, then shows the
 * join popup to users without an account or goes to the PlayAndShare scene.
 */
using System;
using UnityEngine;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.PlayAndShare;
using Random = UnityEngine.Random;

namespace PelvaNix.Bloxels
{
    public class ArcadeGameplaySceneController : SceneController
    {
        [SerializeField] private TitleScreenTransitionController _titleScreenController;
        [SerializeField] private GameplayController _gameplayController;
        [SerializeField] private Onboarding.GameplayDemoTransition _deathTransition;
        [SerializeField] private Onboarding.GameplayDemoTransition _gameCompleteTransition;
        /// <summary>
        /// Covers the screen from Awake until Start has shown the title screen; EndGame leaves it
        /// on after a quit and off after a completion.
        /// </summary>
        [SerializeField] private GameObject _gpuCover;

        [Space, SerializeField, Header("TESTING")] private string _testGameId = "5bc762cfecb66b0019f2a080";

        private NotificationCenter Notifications { get { return Utilities.SingletonComponent<NotificationCenter>.Instance; } }

        private AppStateManager _appState;
        private SharedGameMeta _sharedMeta;
        private GameMetaData _gameMeta;
        /// <summary>
        /// Filled only when the asynchronous owner lookup in Start succeeds, so it stays null until
        /// then; it is what the join popup receives.
        /// </summary>
        private User _gameOwner;

        void Awake()
        {
            _gpuCover.SetActive(true);
        }

        void Start()
        {
            _appState = Utilities.SingletonComponent<AppStateManager>.Instance;
            _gameMeta = _appState.GetGameToPlay();
            _sharedMeta = _appState.GetMetaForPlay();
            // The lookup is asynchronous, so the code below does not wait for the owner; on
            // failure only an error is logged and _gameOwner remains null.
            servicesManager.DataService.GetUserById(
                _sharedMeta.gameOwnerId,
                (user) => { _gameOwner = user; },
                (error) => { Debug.LogError("Could not get User Id " + _sharedMeta.author); }
            );

            // Without a game there is nothing to show, so Start stops here with an exception,
            // before the cover is turned off.
            if (_gameMeta == null)
            {
                throw new System.ArgumentException("NO Game in App State Manager");
            }

            _titleScreenController.Show(_gameMeta, _sharedMeta.title, _gameMeta.settings.GlobalMusic, _sharedMeta.author, Gameplay.HUD.ElementType.GroupTopDownAll);
            // The cover is removed only after Show has been called, so nothing is seen before the
            // title screen is set up.
            _gpuCover.SetActive(false);
        }

        void OnEnable()
        {
            // Every subscription here is undone in OnDisable, so disabling and re-enabling the
            // component does not register handlers twice.
            _gameplayController.OnPlayerDeath += ArcadeGameplayController_HandlePlayerDeath;
            _deathTransition.OnTransitionStart.AddListener(_gameplayController.PlayDeathJingle);
            // Both cover listeners run in the order added: the level restarts from the checkpoint,
            // then the title screen's music starts again, undoing the fade begun in the death
            // handler.
            _deathTransition.OnCover.AddListener(_gameplayController.ReplayFromCheckpoint);
            _deathTransition.OnCover.AddListener(StartGameplayMusic);
            _gameplayController.OnQuit.AddListener(ArcadeGameplayController_HandleGameQuit);
            GameState.Instance.OnEndScreen += ArcadeGameplayController_HandleEndFlag;
            // Completion ends the game only once the completion transition covers the screen, not
            // at the moment the end flag is reached.
            _gameCompleteTransition.OnCover.AddListener(ArcadeGameplayController_HandleSceneFadeComplete);
        }

        void OnDisable()
        {
            _gameplayController.OnPlayerDeath -= ArcadeGameplayController_HandlePlayerDeath;
            _deathTransition.OnTransitionStart.RemoveListener(_gameplayController.PlayDeathJingle);
            _deathTransition.OnCover.RemoveListener(_gameplayController.ReplayFromCheckpoint);
            _deathTransition.OnCover.RemoveListener(StartGameplayMusic);
            _gameplayController.OnQuit.RemoveListener(ArcadeGameplayController_HandleGameQuit);
            GameState.Instance.OnEndScreen -= ArcadeGameplayController_HandleEndFlag;
            _gameCompleteTransition.OnCover.RemoveListener(ArcadeGameplayController_HandleSceneFadeComplete);
        }

        private void TryGetTestGame(Action<GameMetaData> callback)
        {
            Utilities.SingletonComponent<ServicesManager>.Instance.DataService.GetGameById(
                _testGameId,
                (serverGame) =>
                {
                    AssetMetaData<Game> metaData;
                    Game game;
                    serverGame.Split(out metaData, out game);
                    callback(metaData as GameMetaData);
                },
                (error) => { throw new System.ArgumentException(_testGameId + " could not be fetched from server"); }
            );
        }

        private void ArcadeGameplayController_HandlePlayerDeath()
        {
            // The transition plays the death jingle at its start (wired in OnEnable) while the
            // music fades out over half a second.
            _deathTransition.Play();
            FadeOutGameplayMusic();
        }

        private void ArcadeGameplayController_HandleGameQuit()
        {
            EndGame(true);
        }

        private void ArcadeGameplayController_HandleSceneFadeComplete()
        {
            EndGame();
        }


        /// <summary>
        /// Shared by quitting (didQuitInsteadOfComplete true) and completing (false). The
        /// unfinished-play counter is raised before TryAskToJoin reads it, so the first ended play
        /// counts as 1.
        /// </summary>
        private void EndGame(bool didQuitInsteadOfComplete = false)
        {
            _gameplayController.Stop();
            PrefsManager.IncrementGamePlayCountEvenWithoutFinish();

            // When the join popup is shown, its buttons leave the scene themselves, so direct
            // navigation happens only when no popup appeared.
            if (!TryAskToJoin(didQuitInsteadOfComplete))
            {
                _gpuCover.SetActive(didQuitInsteadOfComplete);
                Utilities.SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.PlayAndShare);
            }

        }

        /// <summary>
        /// Only users without an active account are asked, on the first ended play and on every
        /// third one: counts 1, 3, 6 and 9 show the popup, while 2, 4, 5 and 7 do not. Returns true
        /// when the popup is shown, so the caller does not navigate. Accepting posts the choice and
        /// goes home to join; declining posts the choice, applies the cover flag and goes to
        /// PlayAndShare.
        /// </summary>
        private bool TryAskToJoin(bool doGpuCover = false)
        {
            if (UserSessionPrefs.ActiveUser == null)
            {
                if (PrefsManager.GamePlaysCountEvenWithoutFinish == 1 || PrefsManager.GamePlaysCountEvenWithoutFinish % 3 == 0)
                {
                    Notifications
                    .ShowJoinTodayPopup()
                    .Initialize(_sharedMeta, _gameMeta, _gameOwner,
                        () =>
                        {
                            AnalyticsManager.PostGameJoinChoice(true);
                            Notifications.DestroyActivePopup();
                            Utilities.SingletonComponent<BloxelsSceneManager>.Instance.GoHomeAndJoin();
                        },
                        () =>
                        {
                            AnalyticsManager.PostGameJoinChoice(false);
                            Notifications.DestroyActivePopup();
                            _gpuCover.SetActive(doGpuCover);
                            Utilities.SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.PlayAndShare);
                        }
                    );
                    return true;
                }
            }
            return false;
        }

        private void ArcadeGameplayController_HandleEndFlag(byte choice)
        {
            // tweenProgress only serves as a timer: tweening it from 0 to 1 over four seconds
            // delays the OnComplete work by four seconds.
            float tweenProgress = 0f;
            DOTween.To(() => tweenProgress, x => tweenProgress = x, 1f, 4f).OnComplete(() =>
            {
                // Passing true includes inactive children, so sources on disabled effect objects
                // are faded too.
                var endFlagSources = _gameplayController.EndFlagEffectsContainer.GetComponentsInChildren<AudioSource>(true);
                float volume = 1f;
                // Each update writes the tweened volume, which goes from 1 to 0 over 0.99 seconds,
                // to all collected sources.
                DOTween.To(() => volume, x => volume = x, 0f, 0.99f).OnUpdate(() =>
                {
                    foreach (var source in endFlagSources)
                    {
                        source.volume = volume;
                    }
                });

                // This completed-play counter is separate from the unfinished-play counter raised
                // in EndGame.
                PrefsManager.IncrementGamePlayCount();
                if (RatingsManager.ShouldTryShowRatingPrompt() && PrefsManager.GamePlaysCount >= 1)
                {
                    Utilities.SingletonComponent<NotificationCenter>.Instance.ShowRatingPopup();
                }
                // Its cover moment calls HandleSceneFadeComplete, which runs EndGame as a
                // completion.
                _gameCompleteTransition.Play();
            });
        }

        private void StartGameplayMusic()
        {
            // Uses the music picked through the title screen, so a restart after a death plays the
            // same track.
            Utilities.SingletonComponent<SoundManager>.Instance.PlayMusic(_titleScreenController.GameMusicChoice);
        }

        private void FadeOutGameplayMusic()
        {
            Utilities.SingletonComponent<SoundManager>.Instance.FadeOutMusic(0.5f);
        }
    }
}
