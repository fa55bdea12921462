/*
 * Runs the home scene. AwakeInit takes the services singleton, instantiates the user menu and nav
 * menu under the same parent, and hands this controller to the login controller and
 * forgot-password menu. The controller then acts as the user menu's listener, where opening and
 * closing toggle the home panel and it handles logout, account updates and avatar updates. It also
 * acts as the server-error handler, forwarding every error to the NotificationCenter singleton.
 * DataService requests report back through callbacks that update the badge, the stored user
 * session, or the current scene.
 */
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{

    public class HomeSceneController : SceneController, IUserMenuListener, IHandleServerError
    {
        [Header("User Components")]
        [SerializeField]
        private GameObject _userMenuPrefab;
        [SerializeField]
        private Transform _userMenuParent;
        [SerializeField]
        private EduAccountBadge _userBadge;

        [Space]
        [Header("Home Components")]
        [SerializeField]
        private HomeMenu _menu;
        [SerializeField]
        private UINavMenu _navMenuPrefab;
        [SerializeField]
        private UIInteractable _navButton;
        [SerializeField]
        private EduLoginController eduLoginController;
        [SerializeField]
        private ForgotPasswordMenu _forgotPasswordMenu;
        [SerializeField]
        private GameObject _loginModuleContainer;
        [SerializeField]
        private UIInteractable _forgotPasswordLink;

        /// <summary>
        /// Created from prefabs in AwakeInit rather than assigned in the inspector.
        /// </summary>
        EduUserMenu _userMenu;
        UINavMenu _navMenu;

        ServicesManager _servicesManager;
        /// <summary>
        /// Looked up from the singleton on every access rather than cached.
        /// </summary>
        public NotificationCenter Notifications
        {
            get
            {
                return SingletonComponent<NotificationCenter>.Instance;
            }
        }
        public EduUserMenu UserMenu { get { return null; } }

        protected override void AwakeInit()
        {
            base.AwakeInit();
            _servicesManager = SingletonComponent<ServicesManager>.Instance;

            // The prefab is a plain GameObject, so the EduUserMenu component is fetched after
            // instantiation; Init(this) makes this controller receive the menu's callbacks.
            _userMenu = GameObject.Instantiate(_userMenuPrefab, _userMenuParent).GetComponent<EduUserMenu>();
            _userMenu.Init(this);
            _navMenu = Instantiate(_navMenuPrefab, _userMenuParent);

            eduLoginController.Init(this);

            // The reset request is passed as a method-group delegate, so the menu calls
            // DataService directly when submitted.
            _forgotPasswordMenu.Initialize(this, SingletonComponent<ServicesManager>.Instance.DataService.RequestResetPassword);
        }

        void Start()
        {
            // If the scene manager does not already record Home, it is set by hand so later
            // navigation starts from the correct scene.
            if(BloxelsSceneManager.CurrentScene != SceneName.Home)
            {
                SingletonComponent<BloxelsSceneManager>.Instance.ManuallySetCurrentScene(SceneName.Home);
            }

            SoundManager.Instance.PlayEditorMusic();
        }

        private void OnEnable()
        {
            _userBadge.Interactable.OnClick += HandleUserBadgeClick;
            // Relies on _navMenu having been created in AwakeInit; OnDisable removes the same
            // delegate.
            _navButton.OnClick += _navMenu.Open;
            _forgotPasswordLink.OnClick += HandleForgotPasswordPressed;
        }

        private void OnDisable()
        {
            _userBadge.Interactable.OnClick -= HandleUserBadgeClick;
            _navButton.OnClick -= _navMenu.Open;
            _forgotPasswordLink.OnClick -= HandleForgotPasswordPressed;
        }

        void HandleUserBadgeClick()
        {
            // The null-conditional passes a null username when no user is active.
            _userMenu.Open(_userBadge.avatarImage.texture, UserSessionPrefs.ActiveUser?.username);
        }

        private void HandleForgotPasswordPressed()
        {
            ShowForgotPasswordMenu(true);
        }

        /// <summary>
        /// Exactly one of the forgot-password menu and the login module is visible at a time.
        /// </summary>
        public void ShowForgotPasswordMenu(bool shouldShow)
        {
            if (shouldShow)
            {
                _forgotPasswordMenu.Show();
                _loginModuleContainer.gameObject.SetActive(false);
            }
            else
            {
                _forgotPasswordMenu.Hide();
                _loginModuleContainer.gameObject.SetActive(true);
            }
        }

        #region IUserMenuListener

        public void OnUserMenuOpen()
        {
            // Badges are requested only for an edu session, but the home panel is hidden in every
            // case so it does not sit behind the open menu.
            if (UserSessionPrefs.HasActiveEduSession())
            {
                _servicesManager.DataService.GetBadgesForUser(UserSessionPrefs.ClassCode, UserSessionPrefs.ActiveUser._id, OnUserBadgesReceived, OnUserBadgesError);
            }

            _menu.HidePanel();
        }

        public void OnUserMenuClose()
        {
            _menu.ShowPanel();
        }

        public void OnLogout()
        {
            _userBadge.DeActivate();

            // Guests are logged out locally and sent home at once. Other users get a server
            // logout, and both its success and error callbacks go to Home, so a failed request
            // still leaves the scene.
            if (UserSessionPrefs.IsGuest)
            {
                UserSessionPrefs.Logout();
                SingletonComponent<BloxelsSceneManager>.Instance.ForceGoHome();
            }
            else
            {
                SingletonComponent<ServicesManager>.Instance.DataService.LogoutUser(UserSessionPrefs.ClassCode, () => {
                    Debug.Log("Logged out");
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                }, (error) => {
                    Debug.Log("Logged out error");
                    SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
                });
            }
        }

        public void OnUpdateAccountInfo()
        {
            _userBadge.SetName(UserSessionPrefs.ActiveUser.username);
        }

        public void OnUpdateAvatar(Texture texture, Frame frameToSave)
        {
            // The badge shows the new texture before the save is attempted, so the UI updates even
            // if saving fails.
            _userBadge.UpdateBadge(texture);

            // If the user logged out quickly before the avatar saved, we can just abort out of trying that
            if (UserSessionPrefs.ActiveUser == null)
            {
                Notifications.NotifyUserLogoutAndReturnHome();
                return;
            }

            // The avatar is written locally only after the server save succeeds.
            SingletonComponent<ServicesManager>.Instance.DataService.SaveAvatar(UserSessionPrefs.ActiveUser._id, frameToSave, () => {
                UserSessionPrefs.SerializeAvatar(frameToSave);
            }, (error) => {
                HandleServerErrorWithMessage(error, "There was an error saving your Avatar to your account. Please try again or logout & restart the app if the problem continues.");
            });
        }

        public void TurnOnNavMenu()
        {
            // The nav menu and its button are always shown or hidden together.
            _navMenu.gameObject.SetActive(true);
            _navButton.gameObject.SetActive(true);
        }

        public void TurnOffNavMenu()
        {
            _navMenu.gameObject.SetActive(false);
            _navButton.gameObject.SetActive(false);
        }

        #endregion IUserMenuListener

        #region Network Callbacks

        public void OnUserBadgesReceived(Badge[] badges)
        {
            // A null or empty array leaves the stored badges and session unchanged, but
            // TryActivateBadges still runs.
            if (badges != null && badges.Length > 0)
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

        #endregion Network Callbacks

        #region IHandleServerError

        public void ShowGuestPopup()
        {
            Notifications.ShowGuestPopup();
        }

        public void HandleServerError(ServerError error)
        {
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }

        public void InstantiateUserMenu(GameObject prefab, Transform container)
        {
            Debug.LogError("Not Implemented");
        }

        #endregion IHandleServerError

    }
}
