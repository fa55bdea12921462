/*
 * Runs demo games in the onboarding scene. One transition animation handles both entering and
 * leaving a game, and a second one handles player death. OpenGame and ExitGame only store state
 * and play the transition; its start, cover and complete callbacks do the work, branching on
 * _gameLoaded. Entering subscribes gameplay events and fades menu music, then loads the game at
 * cover. Leaving unsubscribes, fades game music, then stops and unloads at cover. OnGameLoaded and
 * OnGameUnloaded let the menu hide or show itself, and reaching the end flag exits after a delay.
 */
using UnityEngine;
using UnityEngine.Events;
using PelvaNix.Bloxels.Gameplay;
using static PelvaNix.Bloxels.Gameplay.HUD;
using PelvaNix.Bloxels.DataStructures;
using Game = PelvaNix.Bloxels.DataStructures.Game;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using DG.Tweening;

namespace PelvaNix.Bloxels.Onboarding
{
    public sealed class OnboardingGameplayController : MonoBehaviour
    {

        [SerializeField] GameplayController _gameplayController;

        [SerializeField] StoryTextDisplayController _storyTextDisplayController;

        [SerializeField] GameplayDemoTransition _gameplayTransition;

        [SerializeField] GameplayDemoTransition _deathTransition;

        GameMetaData _currentGameMeta;

        public UnityEvent OnGameLoaded;

        public UnityEvent OnGameUnloaded;

        float _originalMusicVolume = 1f;

        /// <summary>
        /// Flips only at a transition's cover. The start and cover handlers therefore see the old
        /// state and complete sees the new one, which is how an entering transition is told from a
        /// leaving one.
        /// </summary>
        bool _gameLoaded;

        AudioClip _menuMusic;

        Tween _endFlagTween;

        void OnEnable()
        {
            _gameplayTransition.OnTransitionStart.AddListener(HandleGameplayTransitionStart);
            _gameplayTransition.OnCover.AddListener(HandleGameplayTransitionCover);
            _gameplayTransition.OnTransitionComplete.AddListener(HandleGameplayTransitionComplete);
            // The death transition plays the jingle as it starts. While the screen is covered, it
            // restarts from the checkpoint and resumes the game's music.
            _deathTransition.OnTransitionStart.AddListener(_gameplayController.PlayDeathJingle);
            _deathTransition.OnCover.AddListener(_gameplayController.ReplayFromCheckpoint);
            _deathTransition.OnCover.AddListener(PlayGameMusic);
            _gameplayController.OnQuit.AddListener(ExitGame);
        }

        void OnDisable()
        {
            _gameplayTransition.OnTransitionStart.RemoveListener(HandleGameplayTransitionStart);
            _gameplayTransition.OnCover.RemoveListener(HandleGameplayTransitionCover);
            _gameplayTransition.OnTransitionComplete.RemoveListener(HandleGameplayTransitionComplete);
            _deathTransition.OnTransitionStart.RemoveListener(_gameplayController.PlayDeathJingle);
            _deathTransition.OnCover.RemoveListener(_gameplayController.ReplayFromCheckpoint);
            _deathTransition.OnCover.RemoveListener(PlayGameMusic);
            _gameplayController.OnQuit.RemoveListener(ExitGame);
        }

        /// <summary>
        /// Subscribed at the start of entering and dropped at the start of leaving, so death and
        /// the end flag are handled only while a game runs.
        /// </summary>
        void SubscribeGameplayEvents()
        {
            _gameplayController.OnPlayerDeath += GameplayController_HandlePlayerDeath;
            GameState.Instance.OnEndScreen += HandleGameEndFlag;
        }

        void UnsubscribeGameplayEvents()
        {
            _gameplayController.OnPlayerDeath -= GameplayController_HandlePlayerDeath;
            GameState.Instance.OnEndScreen -= HandleGameEndFlag;
        }

        void GameplayController_HandlePlayerDeath()
        {
            _deathTransition.Play();
            FadeOutGameplayMusic();
        }

        void HandleGameplayTransitionStart()
        {
            if (!_gameLoaded)
            {
                SubscribeGameplayEvents();
                FadeOutMenuMusic();
            }
            else
            {
                UnsubscribeGameplayEvents();
                FadeOutGameplayMusic();
            }
        }

        void HandleGameplayTransitionCover()
        {
            if (_gameLoaded)
            {
                UnloadCurrentGame();
            }
            else
            {
                LoadCurrentGame();
            }
        }

        /// <summary>
        /// Menu music resumes only after a leaving transition, and only when _menuMusic has been
        /// set.
        /// </summary>
        void HandleGameplayTransitionComplete()
        {
            if (!_gameLoaded && _menuMusic != null)
            {
                SoundManager.Instance.PlayMusic(_menuMusic);
            }
        }

        public void OpenGame(GameMetaData gameMeta)
        {
            _currentGameMeta = gameMeta;
            _gameplayTransition.Play();
        }

        /// <summary>
        /// Killing the pending end-flag tween keeps it from calling ExitGame again after a manual
        /// exit.
        /// </summary>
        public void ExitGame()
        {
            _endFlagTween?.Kill();
            _endFlagTween = null;
            _storyTextDisplayController.Hide();
            _gameplayTransition.Play();
        }

        void LoadCurrentGame()
        {
            Game _game = _currentGameMeta.asset;

            SoundManager.Instance.PlayMusic(_currentGameMeta.settings.GlobalMusic);

            _gameplayController.Play(_currentGameMeta, _game.playerStartCoordinate, _game.playerStartCoordinate);
            _gameplayController.ShowHUD(ElementType.GroupTopDownDemoGameplay);
            _gameLoaded = true;
            OnGameLoaded?.Invoke();
        }

        void UnloadCurrentGame()
        {
            _gameplayController.Stop();
            _gameplayController.HideHUD();
            _currentGameMeta = null;
            _gameLoaded = false;
            OnGameUnloaded?.Invoke();
        }

        void PlayGameMusic()
        {
            SoundManager.Instance.PlayMusic(_currentGameMeta.settings.GlobalMusic);
        }

        void FadeOutMenuMusic()
        {
            SoundManager.Instance.FadeOutMusic(0.5f);
        }

        void FadeOutGameplayMusic()
        {
            SoundManager.Instance.FadeOutMusic(0.5f);
        }

        /// <summary>
        /// The first tween only waits 3.5 seconds. When it ends, the end-flag audio sources fade
        /// from volume 1 to 0 over 0.5 seconds while ExitGame starts the leaving transition.
        /// </summary>
        void HandleGameEndFlag(byte choice)
        {
            float tweenProgress = 0;
            _endFlagTween = DOTween.To(()=> tweenProgress, x=> tweenProgress = x, 1, 3.5f).OnComplete(()=> {
                _endFlagTween = null;
                AudioSource[] endFlagSources = _gameplayController.EndFlagEffectsContainer.GetComponentsInChildren<AudioSource>(true);
                float volume = 1;
                DOTween.To(() => volume, x => volume = x, 0, 0.5f).OnUpdate(() => {
                    foreach (AudioSource source in endFlagSources)
                    {
                        source.volume = volume;
                    }
                });
                ExitGame();
            });
        }
    }
}
