/*
 * Runs the in-game pause screen. Open fills the map and cartridge views and fades in an overlay,
 * and the overlay's fade events drive the rest. When fade-in starts, the container is enabled and
 * gameplay pauses; when fade-out completes, the container is disabled and gameplay resumes. Each
 * button opens a `PauseSubMenu`, which marks itself as `activeSubMenu` and covers the other
 * buttons, and a tap on the overlay backs out one level. Confirm events from the checkpoint,
 * start-over and quit submenus restart or quit, with `_closedMenuAndQuitGame` keeping the fade-out
 * from resuming gameplay afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Bloxels.Editor2;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class PauseMenu : MonoBehaviour
    {
        /// <summary>
        /// Chosen just before the restart transition plays and read when the transition covers the
        /// screen.
        /// </summary>
        private enum RestartMode : byte
        {
            FromBeginning,
            FromCheckpoint
        }

		RestartMode _restartMode;



		#region Serialized Fields 
		[Header("Dependencies")]
        [SerializeField] GameplayController _gameplayController;
        [SerializeField] GameplayDemoTransition _restartTransition;
        [Space]
        [SerializeField] GameObject _container;
        [SerializeField] UITapOverlay _uiTapOverlay;
        [SerializeField] GraphicFadeTweenComponent _overlayFader;
        [SerializeField] UIInteractable _resumeButton;
        [SerializeField] UIInteractable _controlsButton;
        [SerializeField] UIInteractable _checkpointButton;
        [SerializeField] UIInteractable _startOverButton;
        [SerializeField] UIInteractable _quitButton;
        [SerializeField] GameObject[] _buttonCovers;
        [SerializeField] PauseSubMenu _controlsMenu;
        [SerializeField] PauseSubMenu _checkpointMenu;
        [SerializeField] PauseSubMenu _startOverMenu;
        [SerializeField] PauseSubMenu _quitMenu;
        [SerializeField] UIGameCart _cartridge;

        [Space]
		[Header("Map")]
		[SerializeField] MapMenu _mapMenu;


		/// <summary>
		/// Set by PauseSubMenu.Show and cleared by CloseActiveSubMenu; null means the main panel is
		/// in front.
		/// </summary>
		[HideInInspector] public PauseSubMenu activeSubMenu;
        [SerializeField] AnchoredPositionShowable _pausePanelMovable;
		#endregion
			 
		#region Unity Event Support
		/// <summary>
		/// These expose the submenus' OnConfirm events, so listeners added here run when that
		/// submenu's OK button is pressed.
		/// </summary>
		public UnityEngine.Events.UnityEvent OnQuitSelected => _quitMenu.OnConfirm;
        public UnityEngine.Events.UnityEvent OnStartOverSelected => _startOverMenu.OnConfirm;
        public UnityEngine.Events.UnityEvent OnCheckpointSelected => _checkpointMenu.OnConfirm;
		#endregion

		#region Unity Messages
		/// <summary>
		/// Gives the start-over and quit submenus their back-reference, which their Show and Hide
		/// call into.
		/// </summary>
		void Awake()
        {
            _startOverMenu.controller = this;
            _quitMenu.controller = this;
            _overlayFader.Initialize();
        }

		/// <summary>
		/// Each subscription here is undone in OnDisable; keep both lists matched, or re-enabling
		/// the menu adds handlers twice.
		/// </summary>
		void OnEnable()
		{
			_uiTapOverlay.OnClick += CloseActiveSubMenu;
			OnCheckpointSelected.AddListener(RestartFromCheckpoint);
			OnStartOverSelected.AddListener(RestartFromBeginning);
			OnQuitSelected.AddListener(QuitGame);

            _resumeButton.OnClick += Close;
            _controlsButton.OnClick += _controlsMenu.Show;
            _checkpointButton.OnClick += _checkpointMenu.Show;
            _startOverButton.OnClick += _startOverMenu.Show;
            _quitButton.OnClick += _quitMenu.Show;
			
			// Overlay
			_overlayFader.OnFadeInStart += EnableContainer;
			// Container visibility and pause state follow the overlay fade, so gameplay pauses as
			// fade-in starts and resumes only after fade-out has finished.
			_overlayFader.OnFadeOutComplete += DisableContainer;
			_overlayFader.OnFadeInStart += PauseGameplay;
			_overlayFader.OnFadeOutComplete += ResumeGameplay;

			// Restart
			_restartTransition.OnCover.AddListener(CloseForRestartTransition);
            // Added after CloseForRestartTransition, so on cover the menu is torn down first and
            // gameplay restarts second.
            _restartTransition.OnCover.AddListener(RestartGameplayOnTransitionCover);
		}

		void OnDisable()
		{
			_uiTapOverlay.OnClick -= CloseActiveSubMenu;
			OnCheckpointSelected.RemoveListener(RestartFromCheckpoint);
			OnStartOverSelected.RemoveListener(RestartFromBeginning);
			OnQuitSelected.RemoveListener(QuitGame);
			
			_resumeButton.OnClick -= Close;
            _controlsButton.OnClick -= _controlsMenu.Show;
            _checkpointButton.OnClick -= _checkpointMenu.Show;
            _startOverButton.OnClick -= _startOverMenu.Show;
            _quitButton.OnClick -= _quitMenu.Show;
			
			// Overlay
			_overlayFader.OnFadeInStart -= EnableContainer;
			_overlayFader.OnFadeOutComplete -= DisableContainer;
			_overlayFader.OnFadeInStart -= PauseGameplay;
			_overlayFader.OnFadeOutComplete -= ResumeGameplay;

			// Restart
			_restartTransition.OnCover.RemoveListener(CloseForRestartTransition);
            _restartTransition.OnCover.RemoveListener(RestartGameplayOnTransitionCover);
        }
		#endregion



		#region Container
		void EnableContainer() => _container.SetActive(true);
		void DisableContainer() => _container.SetActive(false);
		#endregion



		#region Open
		/// <summary>
		/// Map and cartridge are rebuilt from the current state on every open; the flag is cleared
		/// so a later Close resumes gameplay again.
		/// </summary>
		public void Open(GameState state, Character currentCharacter)
        {
			_mapMenu.Initialize(state.CurrentMetaData, currentCharacter, _gameplayController.GetCurrentPlayerCoordinate(), _gameplayController.GetNormalizedCameraPositionInWrapper);
			_cartridge.Initialize(new CartridgeOptions(state.CurrentMetaData));
            _closedMenuAndQuitGame = false;
            _overlayFader.FadeIn(UIAnimationManager.speedMedium);
            ShowAllButtons();
            _pausePanelMovable.Show();
        }
		#endregion

		#region Close
		bool _closedMenuAndQuitGame;
        /// <summary>
        /// Instant teardown while the restart transition hides the screen: a zero-length fade-out
        /// and an immediate panel hide. The flag is set so the fade-out's resume handler does
        /// nothing.
        /// </summary>
        void CloseForRestartTransition()
        {
            _closedMenuAndQuitGame = true;
            _overlayFader.FadeOut(0f);
            if (activeSubMenu != null)
                activeSubMenu.Hide();
            _mapMenu.Hide(true);
            _pausePanelMovable.HideImmediate();
        }

        /// <summary>
        /// Animated close; gameplay resumes through ResumeGameplay once the overlay fade-out
        /// completes.
        /// </summary>
        public void Close()
        {
            _mapMenu.Hide(true);
            _overlayFader.FadeOut(UIAnimationManager.speedMedium);
            _pausePanelMovable.Hide();
        }
        #endregion

        #region Gameplay
        void PauseGameplay() => _gameplayController.Pause();

        void ResumeGameplay()
        {
            // After a quit or restart the controller is not resumed here; Quit, Replay or
            // ReplayFromCheckpoint take over instead.
            if (_closedMenuAndQuitGame)
				return;		// don't bother ;P

            _gameplayController.Resume();
        }
        #endregion

        #region SubMenu
        /// <summary>
        /// Backs out one level: with a submenu open it hides it and shows the map, keeping the
        /// pause panel up; with none open it closes the whole menu.
        /// </summary>
        public void CloseActiveSubMenu()
        {
            if (activeSubMenu != null)
            {
                activeSubMenu.Hide();
                // Hide leaves activeSubMenu set, so it is cleared here.
                activeSubMenu = null;

                _mapMenu.Show();
                return;
            }

            Close();
        }
        #endregion

        #region Resume
		void Resume()
        {
            ShowAllButtons();
            _pausePanelMovable.Hide();
        }
		#endregion

        #region Restart Gameplay
        /// <summary>
        /// Only records the mode and starts the transition; the actual restart waits for the
        /// transition's cover event.
        /// </summary>
        public void RestartFromBeginning()
        {
            _restartMode = RestartMode.FromBeginning;
            _restartTransition.Play();
        }

        public void RestartFromCheckpoint()
        {
            _restartMode = RestartMode.FromCheckpoint;
            _restartTransition.Play();
        }

        /// <summary>
        /// The HUD is shown before either replay runs.
        /// </summary>
        void RestartGameplayOnTransitionCover()
        {
            _gameplayController.ShowHUD();
            if (_restartMode == RestartMode.FromBeginning)
                _gameplayController.Replay();
            else if (_restartMode == RestartMode.FromCheckpoint)
                _gameplayController.ReplayFromCheckpoint();
        }
		#endregion

		#region Quit Gameplay
		public void QuitGame()
        {
			// Set first so the fade-out started by Close below does not resume the controller.
			_closedMenuAndQuitGame = true;

			_gameplayController.Quit();
            // An open submenu is hidden before the main panel closes.
            if (activeSubMenu != null)
                CloseActiveSubMenu();
            Close();
        }
        #endregion



        #region UI Methods
        /// <summary>
        /// Turns on every cover except the given one and hides the map; a submenu passing its own
        /// cover leaves its button uncovered while the rest are blocked.
        /// </summary>
        public void ApplyButtonCovers(GameObject coverToNotUse)
        {
			_mapMenu.Hide(false);

			foreach (GameObject cover in _buttonCovers)
            {
                if (cover != coverToNotUse)
                    cover.SetActive(true);
            }
        }

        /// <summary>
        /// Undoes ApplyButtonCovers: every cover is turned off and the map is shown again.
        /// </summary>
        public void ShowAllButtons()
        {
            _mapMenu.Show();
            foreach (GameObject cover in _buttonCovers)
            {
                cover.SetActive(false);
            }
        }
        #endregion
    }
}
