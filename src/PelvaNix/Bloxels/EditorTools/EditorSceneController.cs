/*
 * Runs the editor scene: it switches which editor canvas is visible, routes completed board
 * captures to the right editor and handles the user-menu actions. Start hides the background
 * canvas and the decoration editor and sets mode to None. After that, each OnEditorSelected event
 * hides the editor for the old mode and shows the one for the new mode. Capture results go to the
 * editor for the current mode and are also flattened into bytes for the character editor. The
 * user-menu callbacks update the badge, avatar and login session through the data service, and
 * they send any server errors to the notification center.
 */
using System;
using PelvaNix.Bloxels;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Capture;
using UnityEngine;
using PelvaNix.Bloxels.Library;
using DG.Tweening;
using TMPro;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;
using UnityEngine.Events;

//----------------------------------------------------------------------------
// Description: Centralized class for all messages related to the Editor
//----------------------------------------------------------------------------
namespace PelvaNix.Bloxels.EditorTools {
    public class EditorSceneController : SceneController, IUserMenuListener, IHandleServerError {
        [Space]
        [Header("Editor Scene Components")]
        [SerializeField] private EditorHeader _editorHeader;
        [SerializeField] private EditorSplashPanel _splashCanvas;
        [SerializeField] private ColorToolsController _colorTools;
        [SerializeField] private CharacterEditor _characterEditor;
        /// <summary>
        /// Set to the character editor in AwakeInit. It receives the flattened bytes of every
        /// confirmed capture, whatever the current mode is.
        /// </summary>
        private ICaptureListener _captureListener;
        
        [Space]
        [Header("User Components")]
        [SerializeField] private GameObject _userMenuPrefab;
        [SerializeField] private Transform _userMenuParent;
        [SerializeField] private EduAccountBadge _userBadge;
        [SerializeField] private UIInteractable _navButton;
        [SerializeField] private UINavMenu _navMenuPrefab;

        public NotificationCenter Notifications {
            get {
                return NotificationCenter.Instance;
            }
        }

        public EduUserMenu UserMenu { get; }

        private EditorState _editorState;
        private LibraryState _libraryState;
        private ServicesManager _servicesManager;
        private EduUserMenu _userMenu;
        private UINavMenu _navMenu;
        [HideInInspector] public EditorInitializer editorInitializer;
        /// <summary>
        /// The canvas mode currently shown. SwitchCanvasMode compares against it to choose what to
        /// hide. Start resets it to None.
        /// </summary>
        [HideInInspector] public EditorState.Mode mode;

        protected override void AwakeInit() {
            base.AwakeInit();
            // The user menu and nav menu are created here because OnEnable subscribes to them and
            // dereferences them.
            _userMenu = Instantiate(_userMenuPrefab, _userMenuParent).GetComponent<EduUserMenu>();
            // Passes this controller to the user menu, which calls back OnUserMenuOpen, OnLogout,
            // OnUpdateAvatar and the other listener methods.
            _userMenu.Init(this);
            _navMenu = Instantiate(_navMenuPrefab, _userMenuParent);
            editorInitializer = GetComponent<EditorInitializer>();
            _servicesManager = ServicesManager.Instance;
            _libraryState = LibraryState.Instance;
            _editorState = EditorState.Instance;
            _captureListener = _characterEditor;
        }

        private void OnEnable() {
            _editorState.OnEditorSelected += SwitchToCurrentEditorMode;
            _userBadge.Interactable.OnClick += HandleUserBadgeClick;
            _navButton.OnClick += _navMenu.Open;
        }

        private void OnDisable() {
            _editorState.OnEditorSelected -= SwitchToCurrentEditorMode;
            _userBadge.Interactable.OnClick -= HandleUserBadgeClick;
            _navButton.OnClick -= _navMenu.Open;
        }

        void HandleUserBadgeClick() {
            
            // The username stays null when nobody is logged in, and the menu is opened with that
            // null.
            String username = null;
            if (UserSessionPrefs.ActiveUser != null) {
                username = UserSessionPrefs.ActiveUser.username;
            }

            _userMenu.Open(_userBadge.avatarImage.texture, username);
        }

        public void SwitchToCurrentEditorMode() {
            SwitchCanvasMode(_editorState.CurrentMode);
        }

        #region Callbacks

        void Start() {
            // Makes the scene manager report EditorLayout even when this scene was entered some
            // other way.
            if (BloxelsSceneManager.CurrentScene != SceneName.EditorLayout) {
                BloxelsSceneManager.Instance.ManuallySetCurrentScene(SceneName.EditorLayout);
            }

            SoundManager.Instance.PlayEditorMusic();
            // This listener is removed in OnDestroy, not in OnDisable, so captures are still
            // handled while the controller is disabled.
            UnityCaptureEventManager.instance.StartListening(CaptureEvent.CaptureConfirm, HandleCaptureCompleted);
            Init();
            // Set after Init so the first SwitchCanvasMode call to any mode other than None shows
            // its editor and hides nothing.
            mode = EditorState.Mode.None;
        }
        
        #endregion

        void OnDestroy() {
            UnityCaptureEventManager.instance.StopListening(CaptureEvent.CaptureConfirm, HandleCaptureCompleted);
        }
        
        private void Init() {
            BackgroundCanvas.Instance.Hide();
            editorInitializer.decorationEditor.Hide();
        }

        private void HandleCaptureCompleted()
        {
            // Art and Character show the paint board and load the capture into it. Game sends the
            // capture to the game editor. Background and None do nothing specific to their mode.
            bool setSize = false;
            switch (mode) {
                case EditorState.Mode.Art:
                    setSize = true;
                    editorInitializer.decorationEditor.Move(Direction.Up);
                    AnimationTimeline.Instance.Move(Direction.Up);
                    break;
                case EditorState.Mode.Character:
                    setSize = true;
                    editorInitializer.characterEditor.Show();
                    AnimationTimeline.Instance.Move(Direction.Up);
                    break;
                case EditorState.Mode.Game:
                    editorInitializer.gameEditor.UpdateFromCapture(Bloxels2CaptureManager.latest);
                    break;
            }

            if (setSize)
            {
                PixelEditorPaintBoard.Instance.Show();
                PixelEditorPaintBoard.Instance.UpdateFromCapture(Bloxels2CaptureManager.latest);
            }

            // Every mode, None included, flattens the latest capture into block-color bytes for
            // the capture listener.
            byte[] captureData = ArrayUtilities.CreateFlatArrayFromBlockColors(Bloxels2CaptureManager.latest);
            _captureListener.OnCaptureComplete(captureData);
        }

        public void SwitchCanvasMode(EditorState.Mode mode) {
            // Switching to the mode already shown returns early, with no sound and no hide or
            // show.
            if(this.mode == mode) {
                return;
            }
            // The parameter hides the field, so the field is read through this.mode. The old value
            // is kept so its editor can be hidden first. Example: going from Art to Character
            // calls decorationEditor.Hide and then characterEditor.Show.
            EditorState.Mode previous = this.mode;
            this.mode = mode;

            SoundManager.PlaySoundClip(SoundClip.sweepA);

            switch (previous) {
                case EditorState.Mode.Game:
                    editorInitializer.gameEditor.Hide();
                    break;
                case EditorState.Mode.Art:
                    editorInitializer.decorationEditor.Hide();
                    break;
                case EditorState.Mode.Background:
                    editorInitializer.backgroundEditor.Hide();
                    break;
                case EditorState.Mode.Character:
                    editorInitializer.characterEditor.Hide();
                    break;
            }

            switch (mode) {
                case EditorState.Mode.Game:
                    editorInitializer.gameEditor.Show();
                    break;
                case EditorState.Mode.Art:
                    editorInitializer.decorationEditor.Show();
                    break;
                case EditorState.Mode.Background:
                    editorInitializer.backgroundEditor.Show();
                    break;
                case EditorState.Mode.Character:
                    editorInitializer.characterEditor.Show();
                    break;
                default:
                    break;
            }
        }

        public void OnUserMenuOpen() {
            // Get Update for Badges
            if (UserSessionPrefs.HasActiveEduSession()) {
                // Get Quick Listing of Badges Earned
                _servicesManager.DataService.GetBadgesForUser(UserSessionPrefs.ClassCode, UserSessionPrefs.ActiveUser._id, OnUserBadgesReceived, OnUserBadgesError);
            }
        }

        public void OnUserMenuClose() {
        }

        public void OnLogout() {
            // Animate Deactivation of Badge before anything else
            _userBadge.DeActivate();
            
            // Guests are logged out locally. Other users are logged out on the server, and both
            // the success and the error callbacks go Home.
            if (UserSessionPrefs.IsGuest) {
                UserSessionPrefs.Logout();
                BloxelsSceneManager.Instance.ForceGoHome();
            } else {
                ServicesManager.Instance.DataService.LogoutUser(UserSessionPrefs.ClassCode,
                    () => {
                        Debug.Log("Logged out");
                        BloxelsSceneManager.Instance.GoTo(SceneName.Home);
                    },
                    (error) => {
                        Debug.Log("Logged out error");
                        BloxelsSceneManager.Instance.GoTo(SceneName.Home);
                    }
                );
            }


        }

        public void OnUpdateAccountInfo() {
            _userBadge.SetName(UserSessionPrefs.ActiveUser.username);
        }

        public void OnUpdateAvatar(Texture texture, Frame frameToSave) {
            // The badge image changes right away. The local avatar is stored only after the server
            // save succeeds.
            _userBadge.UpdateBadge(texture);

            // Verify session for internal library save
            if (UserSessionPrefs.ActiveUser == null) {
                Notifications.NotifyUserLogoutAndReturnHome();
                return;
            }

            // Update Remote Avatar
            ServicesManager.Instance.DataService.SaveAvatar(UserSessionPrefs.ActiveUser._id, frameToSave,
                () => {
                    // Update Local Avatar after Remote Success
                    UserSessionPrefs.SerializeAvatar(frameToSave);
                },
                (error) => {
                    HandleServerErrorWithMessage(error, "There was an error saving your Avatar to your account. Please try again or logout & restart the app if the problem continues.");
                }
            );
        }

        public void OnUserBadgesReceived(Badge[] badges) {
            // A null or empty badge list leaves the stored session unchanged, but the menu still
            // tries to highlight badges.
            if (badges != null && badges.Length > 0) {
                UserSessionPrefs.ActiveUser.UpdateBadges(badges);
                UserSessionPrefs.SerializeUserSession(UserSessionPrefs.ActiveUser);
            }
            
            // Highlight Badges if any are present
            _userMenu.BadgeController.TryActivateBadges();
        }

        public void OnUserBadgesError(ServerError error) {
            HandleServerError(error);
        }

        public void HandleServerError(ServerError error) {
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message) {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }

        public void InstantiateUserMenu(GameObject prefab, Transform container) {
            Debug.LogError("Not Implemented");
        }
    }
}
