/*
 * Runs the kiosk demo loop. A test game is loaded and its title screen shown, then the player
 * plays. Death, quitting or reaching the end flag each lead through a transition back to a newly
 * loaded test game. A block grid confirmed in the capture manager is turned into a new character
 * and swapped onto the player mid-game. Event wiring is added in OnEnable and removed in
 * OnDisable, and Unity calls OnEnable before Start, so the handlers are in place before Start's
 * first Initialize.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Utilities;
using UnityEngine;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.PlayAndShare;

namespace PelvaNix.Bloxels.Kiosk
{
    public class KioskSceneController : SceneController, IGameProvider, ICaptureListener
    {
        [SerializeField] private TitleScreenTransitionController _titleScreenController = default;
        [SerializeField] private GameplayController _gameplayController = default;
        [SerializeField] private GameplayDemoTransition _deathTransition = default;
        [SerializeField] private GameplayDemoTransition _gameCompleteTransition = default;
        [SerializeField] private CharacterSwapAnimationController characterSwapPrefab = default;
        [SerializeField] private UIInteractable _captureButton = default;

        /// <summary>
        /// Game currently loaded. It is replaced on every Initialize, and StartGameplayMusic reads
        /// its music setting, so the music follows the most recently loaded game.
        /// </summary>
        private GameMetaData _gameMeta;
        public GameMetaData GameMeta { get { return _gameMeta; } }

        private void Start()
        {
            // The scene is marked as kiosk mode by hand before the first game is loaded.
            SingletonComponent<BloxelsSceneManager>.Instance.ManuallySetCurrentScene(SceneName.KioskMode);
            this.Initialize();
        }

        private void OnEnable()
        {
            _captureButton.OnClick += HandleCaptureButtonPressed;

            _gameplayController.OnPlayerDeath += KioskController_HandlePlayerDeath;
            // The death jingle plays when the transition starts. Once the screen is covered, a new
            // game is loaded and then its music is started. The listeners run in the order they
            // were added, so Initialize has already replaced _gameMeta when StartGameplayMusic
            // reads it.
            _deathTransition.OnTransitionStart.AddListener(_gameplayController.PlayDeathJingle);
            _deathTransition.OnCover.AddListener(Initialize);
            _deathTransition.OnCover.AddListener(StartGameplayMusic);

            _gameplayController.OnQuit.AddListener(KioskController_HandleGameQuit);

            GameState.Instance.OnEndScreen += KioskController_HandleEndFlag;

            _gameCompleteTransition.OnCover.AddListener(KioskController_HandleSceneFadeComplete);

            UnityCaptureEventManager.instance.StartListening(CaptureEvent.CaptureConfirm, HandleCaptureComplete);
        }

        private void OnDisable()
        {
            _captureButton.OnClick -= HandleCaptureButtonPressed;
            _gameplayController.OnPlayerDeath -= KioskController_HandlePlayerDeath;

            _deathTransition.OnTransitionStart.RemoveListener(_gameplayController.PlayDeathJingle);
            _deathTransition.OnCover.RemoveListener(Initialize);
            _deathTransition.OnCover.RemoveListener(StartGameplayMusic);

            _gameplayController.OnQuit.RemoveListener(KioskController_HandleGameQuit);

            GameState.Instance.OnEndScreen -= KioskController_HandleEndFlag;

            _gameCompleteTransition.OnCover.RemoveListener(KioskController_HandleSceneFadeComplete);

            UnityCaptureEventManager.instance.StopListening(CaptureEvent.CaptureConfirm, HandleCaptureComplete);
        }

        private void Initialize()
        {
            // Each call takes the next test game from DefaultAssets and shows the title screen for
            // it.
            _gameMeta = DefaultAssets.GetNextTestGame();
            _titleScreenController.Show(_gameMeta, "HERO BUILDER ROOM", _gameMeta.settings.GlobalMusic, "PELVANIX", HUD.ElementType.GroupTopDownAll);
        }

        private void HandleCaptureButtonPressed()
        {
            Bloxels2CaptureManager.instance.Show();
        }

        private void KioskController_HandlePlayerDeath()
        {
            // The transition's own listeners handle the jingle and the reload; this handler only
            // starts the transition and fades the music over 0.5 seconds.
            _deathTransition.Play();
            FadeOutGameplayMusic();
        }

        private void KioskController_HandleGameQuit()
        {
            // Gameplay is stopped first, then a new game is chosen and its title screen shown.
            _gameplayController.Stop();
            Initialize();
        }

        private void KioskController_HandleEndFlag(byte choice)
        {
            // Nothing reads the tweened tweenProgress value; the tween serves as a 4-second timer
            // whose OnComplete runs the end sequence.
            float tweenProgress = 0f;
            DOTween.To(() => tweenProgress, x => tweenProgress = x, 1f, 4f).OnComplete(() =>
            {
                // Passing true includes inactive children, so every AudioSource under the end-flag
                // effects container is faded.
                AudioSource[] endFlagSources = _gameplayController.EndFlagEffectsContainer.GetComponentsInChildren<AudioSource>(true);
                float volume = 1.0f;
                // volume goes from 1 to 0 over 0.99 seconds, and each update copies it into all
                // sources. The game-complete transition is started right after this tween, not
                // when it ends, so the fade and the transition run together.
                DOTween.To(() => volume, x => volume = x, 0f, 0.99f).OnUpdate(() =>
                {
                    foreach (AudioSource source in endFlagSources)
                    {
                        source.volume = volume;
                    }
                });

                _gameCompleteTransition.Play();
            });
        }

        private void KioskController_HandleSceneFadeComplete()
        {
            // Runs when the game-complete transition covers the screen and does the same
            // stop-and-reload as quitting.
            _gameplayController.Stop();
            Initialize();
            Debug.Log("<color=magenta>Handle Scene Fade Complete</color>");
        }

        private void StartGameplayMusic()
        {
            SingletonComponent<SoundManager>.Instance.PlayMusic(_gameMeta.settings.GlobalMusic);
        }

        private void FadeOutGameplayMusic()
        {
            SingletonComponent<SoundManager>.Instance.FadeOutMusic(0.5f);
        }

        public void HandleCaptureComplete()
        {
            // Flattens the latest captured block colors into one byte array. That array becomes
            // both the decoration frame and the new character's states.
            var blockColors = ArrayUtilities.CreateFlatArrayFromBlockColors(Bloxels2CaptureManager.latest);
            OnCaptureComplete(blockColors);
        }

        public void OnCaptureComplete(byte[] blockColors)
        {
            // Builds a 13 by 13 frame from the bytes using the default palette. An empty capture
            // stops here, and the player keeps the current look.
            Frame prospectiveDecorationFrame = new Frame(blockColors, Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f);
            if (prospectiveDecorationFrame.IsEmpty())
            {
                return; //don't add empty decorations.
            }

            var decoration = new Decoration(ID.Generate(), new Frame[] { prospectiveDecorationFrame }, 6);
            Character newCharacter = new Character(decoration);
            newCharacter.PopulateStates(blockColors);
            TriggerCostumeSwap(newCharacter);
        }

        private void TriggerCostumeSwap(Character newCharacter)
        {
            // The renderer's frame is read before and after SetAsset so the swap animation can
            // move from the old look to the new one.
            CharacterEntity player = _gameplayController.PlayerEntity as CharacterEntity;
            var renderer = player.GetComponentInChildren<EntityMeshRenderer>();
            Frame oldFrame = renderer.CurrentFrame;
            renderer.SetAsset(newCharacter);
            (player.RendererComponent as DynamicEntityRenderer).Initialize(!newCharacter.States[(int)CharacterConfig.ActionState.DOUBLE_JUMP].IsEmpty());
            Frame newFrame = renderer.CurrentFrame;

            // The animation is spawned under the player's parent, as the player's sibling. Then
            // both the game state and the player entity take on the new character.
            CharacterSwapAnimationController swapController = Instantiate(characterSwapPrefab, player.transform.parent);
            swapController.Play(player, oldFrame, newFrame);
            GameState.Instance.SetCurrentCharacter(newCharacter);
            player.Initialize(newCharacter);
        }
    }
}
