/*
 * Runs the share-flow test step, where the player plays the game and then returns to the menu
 * through one shared transition. Both the play button and the gameplay OnQuit event trigger
 * _transition, and HandleTransitionCover picks the direction from whether the share canvas is
 * enabled. A separate death transition handles respawns, and reaching an end flag schedules a
 * quit. OnEnable and OnDisable add and remove the same listeners.
 */
using DG.Tweening;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public sealed class TestGameMenu : StepMenu
  {
    [SerializeField] private GameObject _tubeTvContainer;
    [SerializeField] private TitleScreenPanel _titlePanelWindow;
    [SerializeField] private UIInteractable _buttonPlay;
    [SerializeField] private Button _buttonDone;
    [SerializeField] private TitleScreenTransitionController _titleScreen;
    [SerializeField] private ManagedCanvas _shareFlowCanvas;
    [SerializeField] private GameplayController _gameplayController;
    [SerializeField] private GameplayDemoTransition _transition;
    [SerializeField] private GameplayDemoTransition _deathTransition;

    private SoundManager _soundManager;
    private AudioClip _shareSceneMusic;
    private Tween _endFlagTween;

    /// <summary>
    /// Cached in Awake, which runs before this object's OnEnable.
    /// </summary>
    private void Awake()
    {
      _soundManager = SoundManager.Instance;
    }

    protected override void OnEnable()
    {
      base.OnEnable();

      _titlePanelWindow.InitializeDisplay(controller.GetGameTitle(), UserSessionPrefs.ActiveUser?.username,
        controller.GetCharacter());
      _tubeTvContainer.SetActive(true);

      _transition.OnTransitionStart.AddListener(HandleTransitionStart);
      _transition.OnCover.AddListener(HandleTransitionCover);
      _deathTransition.OnTransitionStart.AddListener(_gameplayController.PlayDeathJingle);
      _deathTransition.OnCover.AddListener(_gameplayController.ReplayFromCheckpoint);
      _deathTransition.OnCover.AddListener(StartGameplayMusic);
      _gameplayController.OnPlayerDeath += HandlePlayerDeath;
      _buttonPlay.OnClick += _transition.Play;

      _buttonDone.onClick.AddListener(HandleDoneClicked);
      _gameplayController.OnQuit.AddListener(_transition.Play);

      GameState.Instance.OnEndScreen += HandleGameEndFlag;
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      if (_tubeTvContainer != null)
      {
        _tubeTvContainer.SetActive(false);
      }

      _transition.OnTransitionStart.RemoveListener(HandleTransitionStart);
      _transition.OnCover.RemoveListener(HandleTransitionCover);
      _deathTransition.OnTransitionStart.RemoveListener(_gameplayController.PlayDeathJingle);
      _deathTransition.OnCover.RemoveListener(_gameplayController.ReplayFromCheckpoint);
      _deathTransition.OnCover.RemoveListener(StartGameplayMusic);
      _gameplayController.OnPlayerDeath -= HandlePlayerDeath;
      _buttonPlay.OnClick -= _transition.Play;

      _buttonDone.onClick.RemoveListener(HandleDoneClicked);
      _gameplayController.OnQuit.RemoveListener(_transition.Play);

      GameState.Instance.OnEndScreen -= HandleGameEndFlag;
    }


    private void FadeInMenuMusic()
    {
      _soundManager.FadeInMusic(_shareSceneMusic, 1f);
    }

    private void HandleTransitionStart()
    {
      // The playing track is remembered only when leaving the menu, so the return trip does not
      // overwrite it with gameplay music.
      if (_shareFlowCanvas.enabled)
      {
        _shareSceneMusic = _soundManager.currentActiveMusic;
      }

      _soundManager.FadeOutMusic(1f);
    }

    private void HandleTransitionCover()
    {
      // An enabled canvas means the menu is showing, so it is hidden and the title screen starts.
      // Otherwise gameplay is ending, so it is stopped, its HUD is hidden, the menu comes back and
      // the remembered music fades in over one second.
      if (_shareFlowCanvas.enabled)
      {
        _shareFlowCanvas.enabled = false;
        _titleScreen.Show(
          gameMetaData,
          gameMetaData.DisplayTitle,
          gameMetaData.settings.GlobalMusic,
          UserSessionPrefs.ActiveUser?.username,
          HUD.ElementType.GroupShareFlowTopDownGameplay
        );
      }
      else
      {
        // Kills a pending end-flag wait so it cannot call Quit again once the player is already
        // back in the menu.
        _endFlagTween?.Kill();
        _gameplayController.Stop();
        _gameplayController.HideHUD();
        _shareFlowCanvas.enabled = true;
        FadeInMenuMusic();
      }
    }

    private void HandleGameEndFlag(byte choice)
    {
      float tweenProgress = 0;
      // A dummy tween of a local float from 0 to 1 serves as a 3.5-second delay. When it
      // completes, every end-flag audio source, including inactive ones, fades from volume 1 to 0
      // over 0.5 s, and Quit is called as that fade starts.
      _endFlagTween = DOTween.To(() => tweenProgress, x => tweenProgress = x, 1, 3.5f).OnComplete(() =>
      {
        AudioSource[] endFlagSources =
          _gameplayController.EndFlagEffectsContainer.GetComponentsInChildren<AudioSource>(true);
        float volume = 1f;
        DOTween.To(() => volume, x => volume = x, 0, 0.5f)
          .OnUpdate(() =>
          {
            foreach (AudioSource source in endFlagSources)
            {
              source.volume = volume;
            }
          })
          .OnStart(() => _gameplayController.Quit());
      });
    }

    private void HandlePlayerDeath()
    {
      // The death transition plays the jingle at its start and, once the screen is covered,
      // replays from the checkpoint and restarts the game's music.
      _deathTransition.Play();
      FadeOutGameplayMusic();
    }

    private void HandleDoneClicked()
    {
      _gameplayController.Pause();
      _gameplayController.Quit();
    }

    private void StartGameplayMusic()
    {
      _soundManager.PlayMusic(gameMetaData.settings.GlobalMusic);
    }

    private void FadeOutGameplayMusic()
    {
      _soundManager.FadeOutMusic(0.5f);
    }
  }
}
