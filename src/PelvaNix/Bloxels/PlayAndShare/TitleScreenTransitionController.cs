/*
 * Coordinates the move from the title screen into gameplay. Show fills the panel and wires its tap
 * button to BeginGameStartTransition. That method stops music, blocks more taps, starts the game
 * and pauses entity fixed updates while the panel's jump and start effect play. When the effect
 * ends, the panel hides. At hide start, the gameplay camera is sized and placed to match the title
 * character. At hide complete, the camera zooms to 5.5, the player reappears, entity updates
 * resume and the game's music starts.
 */
using DG.Tweening;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using static PelvaNix.Bloxels.Gameplay.HUD;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.UI;

using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class TitleScreenTransitionController : MonoBehaviour
    {
        [SerializeField] private GameplayController _controller;

        [SerializeField] private ManagedCanvas _titleScreenCanvas;
        [SerializeField] private TitleScreenPanel _panel; public TitleScreenPanel Panel => _panel;

        [SerializeField] private HashSetIFixedUpdate[] _entityFixedUpdateGroups;

        [SerializeField] private AudioClip _musicClip;
        public byte GameMusicChoice { get; private set; }

        public ElementType HudGroup { get; private set; }

        private SoundManager _soundManager => SoundManager.Instance;

        private void OnEnable()
        {
            _panel.OnShowStart += HandleShowTitleScreenStart;
            _panel.OnHideStart += HandleHideTitleScreenStart;
            _panel.OnHideComplete += HandleHideTitleScreenComplete;
            // Chains the start text's completion to hiding the panel, which then fires the hide
            // handlers below.
            _panel.OnFlashEffectComplete.AddListener(_panel.Hide);
        }

        private void OnDisable()
        {
            _panel.OnShowStart -= HandleShowTitleScreenStart;
            _panel.OnHideStart -= HandleHideTitleScreenStart;
            _panel.OnHideComplete -= HandleHideTitleScreenComplete;
            _panel.OnFlashEffectComplete.RemoveListener(_panel.Hide);
        }

        public void Show(GameMetaData gameMetaData, string title, byte musicChoice, string creatorName, ElementType hudGroup)
        {
            HudGroup = hudGroup;
            _panel.InitializeDisplay(title, creatorName, gameMetaData.asset.AssetData.character);

            GameMusicChoice = musicChoice;

            // Each Show call adds another listener; HandleHideTitleScreenComplete removes them
            // all.
            _panel.OnClick.AddListener(() => BeginGameStartTransition(gameMetaData));
        }

        public void BeginGameStartTransition(GameMetaData gameMetaData)
        {
            _soundManager.StopMusic();
            // With raycasts off, further taps on the title canvas cannot start the game again
            // during the transition.
            _titleScreenCanvas.DisableRaycaster();

            _controller.Play(gameMetaData);
            SingletonComponent<UpdateManager>.Instance.DisableGroup(_entityFixedUpdateGroups);
            _panel.PlayTransitionEffect(gameMetaData.asset.AssetData.character);
        }

        private void HandleShowTitleScreenStart()
        {
            _titleScreenCanvas.gameObject.SetActive(true);

			if (!float.TryParse(PrefsManager.PreferredMusicVolume, out var volume))
				volume = 1;

			_soundManager.PlayMusic(_musicClip);
        }

        private void HandleHideTitleScreenStart()
        {
            _controller.DisableCamera();
            _controller.ShowHUD(HudGroup);

            float orthographicSize = _panel.CalculateOrthographicSizeByCharacterSize();
            _controller.Camera.orthographicSize = orthographicSize;

            float normalizedCharaterPosition = _panel.CalculateCharacterNormalizedPosition();
            // Shifts the camera down by the character's normalized height times the visible
            // height. For example, 0.15 at size 5 gives -1.5.
            _controller.SetCameraPositionRelativeToPlayer(new Vector2(0, -normalizedCharaterPosition * orthographicSize * 2));
            _controller.SetPlayerInvisible();
        }

        private void HandleHideTitleScreenComplete()
        {
            _titleScreenCanvas.gameObject.SetActive(false);

            _panel.OnClick.RemoveAllListeners();

            _controller.EnableCamera();
            // Zooms from the character-matched size to 5.5 over one second.
            _controller.Camera.DOOrthoSize(5.5f, 1).SetEase(Ease.OutExpo);
            _controller.SetPlayerVisible();

            SingletonComponent<UpdateManager>.Instance.EnableGroup(_entityFixedUpdateGroups);
            _soundManager.PlayMusic(GameMusicChoice);
        }
    }
}
