/*
 * Runs the classroom login flow on the home scene. It shows one screen at a time: class PIN,
 * student picker, password, teacher login, the teacher's class list, or the home menu. Child
 * controllers get a back reference in Awake and call back into the Set*Session and Show* methods
 * as the user moves on. Each session is saved through UserSessionPrefs, and Start reads it to skip
 * login. currentStep records the screen on view so the back button knows where to return. Init
 * must run before Start, because most of Start's paths reach the scene controller's nav menu
 * calls.
 */
using PelvaNix;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class EduLoginController : MonoBehaviour
{
    /// <summary>
    /// Set only by Init; used to turn the nav menu on or off and to show the guest popup.
    /// </summary>
    HomeSceneController _controller;
    /// <summary>
    /// Starts at None; each Show method sets it, and HandleBackButtonPressed reads it.
    /// </summary>
    [HideInInspector]public Step currentStep;
    [HideInInspector]public User user;
    public ClassPinEntryController classPinEntryController;
    public EduUserSelectController eduUserSelectController;
    public EduPasswordEntryController eduPasswordEntryController;
    public EduTeacherLoginController eduTeacherLoginController;
    public ClassroomSelectController classroomSelectController;
    public HomeMenu sideHomeMenu;
    public Button backButton;
    public Image eduBackground;
    public GameObject bloxelsLogoSmall;
    public GameObject bloxelsLogoLarge;
    public EduHomeBackground scrollyBackground;
    [SerializeField] RectTransform _teacherLoginModuleContainer;

    /// <summary>
    /// Hidden in Awake and by every screen except the teacher home menu; its OnClassSelect event
    /// completes a teacher's login through SetClassroomForTeacher.
    /// </summary>
    [SerializeField]ClassroomSelectController _classSelectController;

    public StudentHelpPanel WelcomeMenu;

    [SerializeField] Button _educatorLoginButton;
    [SerializeField] Button _playDemosButton;

    public enum Step {
        None,
        EnterClassroomPin,
        SelectUser,
        EnterStudentPassword,
        TeacherLogin,
        StudentHomeMenu,
        TeacheHomeMenu
    }

    /// <summary>
    /// Back references are set here, before any Start runs, so the child screens can call
    /// SetStudentSession, ShowEduPasswordEntry and the rest.
    /// </summary>
    void Awake() {
        classPinEntryController.controller = this;
        eduUserSelectController.controller = this;
        eduPasswordEntryController.controller = this;
        eduTeacherLoginController.controller = this;
        classroomSelectController.controller = this;
        _classSelectController.Hide();
    }

    /// <summary>
    /// With a saved session, the role picks the menu, and any role other than Student or Educator
    /// gets the consumer menu. With no session the flow begins at the class PIN.
    /// </summary>
    void Start() {
        if(UserSessionPrefs.HasActiveSession()) {
            if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student) {
                ShowStudentHomeMenu();
            } else if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator){
                ShowTeacherHomeMenu();
            } else {
                ShowConsumerHomeMenu();
            }
        } else {
            ShowClassPinEntry();
        }
    }

    public void Init(HomeSceneController homeSceneController) {
        _controller = homeSceneController;
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so disabling and enabling the object
    /// never subscribes a handler twice.
    /// </summary>
    void OnEnable() {
        backButton.onClick.AddListener(HandleBackButtonPressed);
        _educatorLoginButton.onClick.AddListener(ShowTeacherLogin);
        _playDemosButton.onClick.AddListener(ShowDemoGames);
        _classSelectController.OnClassSelect += SetClassroomForTeacher;
    }

    void OnDisable() {
        backButton.onClick.RemoveListener(HandleBackButtonPressed);
        _educatorLoginButton.onClick.RemoveListener(ShowTeacherLogin);
        _playDemosButton.onClick.RemoveListener(ShowDemoGames);
        _classSelectController.OnClassSelect -= SetClassroomForTeacher;

    }

    /// <summary>
    /// Saves user, role and classroom before session services start and the student menu opens.
    /// </summary>
    public void SetStudentSession(User student, Classroom classroom) {
        user = student;
        UserSessionPrefs.SerializeUserSession(student);
        UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Student);
        UserSessionPrefs.SerializeClassroom(classroom);
        ServicesManager.Instance.InitializeForSession();
        ShowStudentHomeMenu();
    }

    /// <summary>
    /// A teacher has no classroom yet. Session services start only in SetClassroomForTeacher, after
    /// a class is picked from the list this menu shows.
    /// </summary>
    public void SetTeacherSession(User teacher) {
        user = teacher;
        UserSessionPrefs.SerializeUserSession(teacher);
        UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Educator);
        ShowTeacherHomeMenu();
    }

    /// <summary>
    /// Reached through _classSelectController.OnClassSelect. ShowHomeMenu hides the class list
    /// before the teacher info menu opens.
    /// </summary>
    public void SetClassroomForTeacher(Classroom classroom) {
        UserSessionPrefs.SerializeClassroom(classroom);
        ServicesManager.Instance.InitializeForSession();
        ShowHomeMenu();
        sideHomeMenu.ShowTeacherInfoMenu();
    }

    public void SetConsumerSession(User consumer) {
        user = consumer;
        UserSessionPrefs.SerializeUserSession(consumer);
        UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Consumer);
        ServicesManager.Instance.InitializeForSession();
        ShowConsumerHomeMenu();
    }
        /// <summary>
        /// Saves the guest user and role but does not start session services here. The guest popup
        /// comes after the consumer menu is up.
        /// </summary>
        public void SetGuestSession(User guest) {
        user = guest;
        UserSessionPrefs.SerializeUserSession(guest);
        UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);

        ShowConsumerHomeMenu();

        _controller.ShowGuestPopup();
    }    

    /// <summary>
    /// The PIN entry and the teacher login section are both turned on, so the first screen shows
    /// both. This is the only screen that turns the nav menu back on.
    /// </summary>
    public void ShowClassPinEntry() {

        HideAllLoginSections();

        bloxelsLogoSmall.gameObject.SetActive(false);

        _classSelectController.Hide();

        classPinEntryController.gameObject.SetActive(true);
        eduTeacherLoginController.gameObject.SetActive(true);

        bloxelsLogoLarge.gameObject.SetActive(true);

        if (currentStep != Step.EnterClassroomPin) {
            currentStep = Step.EnterClassroomPin;
        }

        _controller.TurnOnNavMenu();
    }

    /// <summary>
    /// Used when moving on from the PIN screen with the classroom just found; it also swaps the
    /// large logo for the small one.
    /// </summary>
    public void ShowEduUserSelect(Classroom classroom) {
        HideAllLoginSections();

        eduUserSelectController.Init(classroom);
        eduUserSelectController.gameObject.SetActive(true);

        bloxelsLogoLarge.SetActive(false);
        bloxelsLogoSmall.SetActive(true);

        backButton.gameObject.SetActive(true);

        if (currentStep != Step.SelectUser) {
            currentStep = Step.SelectUser;
        }

        _controller.TurnOffNavMenu();
    }

    /// <summary>
    /// Reloads the picker from the classroom saved in prefs, for returning from the password
    /// screen; the logos are left as they are.
    /// </summary>
    public void ShowEduUserSelect() {
        HideAllLoginSections();

        eduUserSelectController.Init(UserSessionPrefs.Classroom);
        eduUserSelectController.gameObject.SetActive(true);

        backButton.gameObject.SetActive(true);

        if (currentStep != Step.SelectUser) {
            currentStep = Step.SelectUser;
        }

        _controller.TurnOffNavMenu();
    }

    /// <summary>
    /// The flag is set before the screen shows because EduPasswordEntryController reads it when
    /// Next is pressed. The avatar and name come from eduUserSelectController.currentUserItem, so a
    /// user must already be picked.
    /// </summary>
    public void ShowEduPasswordEntry(bool shouldSetPassword) {
        
        eduPasswordEntryController.isSettingPassword = shouldSetPassword;

        HideAllLoginSections();

        eduPasswordEntryController.gameObject.SetActive(true);
        backButton.gameObject.SetActive(true);

        if (currentStep != Step.EnterStudentPassword) {
            currentStep = Step.EnterStudentPassword;
        }

        eduPasswordEntryController.avatarArt.sprite = eduUserSelectController.currentUserItem.avatarArt.sprite;
        eduPasswordEntryController.welcomePhrase.color = UIColorBank.blueMedium;
        if(shouldSetPassword) {
            eduPasswordEntryController.welcomePhrase.text = "Welcome, " + eduUserSelectController.currentUserItem.usernameLabel.text + "! \nCreate a Password";
        } else {
            eduPasswordEntryController.welcomePhrase.text = "Welcome, " + eduUserSelectController.currentUserItem.usernameLabel.text + "! \nEnter your password";
        }

        // The cover at full scale blocks Next until CheckIfSlotsAreFull shrinks it to zero once
        // all four slots hold a value.
        eduPasswordEntryController.nextButtonCover.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// The purple background stays until HandleBackButtonPressed or HandleLogout sets it back to
    /// white.
    /// </summary>
    public void ShowTeacherLogin() {

        HideAllLoginSections();

        eduBackground.color = UIColorBank.purpleLight;

        _classSelectController.Hide();

        eduTeacherLoginController.gameObject.SetActive(true);
        backButton.gameObject.SetActive(true);

        if (currentStep != Step.TeacherLogin) {
            currentStep = Step.TeacherLogin;
        }

        _controller.TurnOffNavMenu();
    }

    public void ShowStudentHomeMenu() {
        if (currentStep != Step.StudentHomeMenu) {
            currentStep = Step.StudentHomeMenu;
        }

        ShowHomeMenu();
    }

    public void ShowConsumerHomeMenu() {
        ShowHomeMenu();
    }

    /// <summary>
    /// Both logos are hidden before the fetch, so the screen stays bare until the class list shows
    /// or the error path returns to teacher login.
    /// </summary>
    public void ShowTeacherHomeMenu() {

        HideAllLoginSections();

        if (currentStep != Step.TeacheHomeMenu) {
            currentStep = Step.TeacheHomeMenu;
        }

        bloxelsLogoSmall.SetActive(false);
        bloxelsLogoLarge.SetActive(false);

        // The class list comes from a fresh fetch of the saved user. If it fails the error is
        // logged and the teacher login is shown again.
        ServicesManager.Instance.DataService.GetUserById(UserSessionPrefs.ActiveUser._id,
            teacher => {
                _classSelectController.Initialize(teacher);
                _classSelectController.Show();
            },
            error => {
                handleServerError(error);
                ShowTeacherLogin();
            });
    }

    /// <summary>
    /// Only writes to the log; nothing on screen changes here.
    /// </summary>
    private void handleServerError(ServerError error) {
        // Matches on the server's error type string; any type not listed falls to the default log
        // line.
        switch (error.error.type) {
            case "AuthenticationError":
                Debug.LogError("Not authenticated with message: " + error.message);
                break;
            case "AccountOutOfDateError":
                Debug.LogError("Your account is out of date with message: " + error.message);
                break;
            case "AccountLockedError":
                Debug.LogError("Your account has been locked with message: " + error.message);
                break;
            case "NotFoundError":
                Debug.LogError("User not found with message: " + error.message);
                break;
            case "MissingFieldError":
                Debug.LogError("Missed something on the login form with message: " + error.message);
                break;
            default:
                Debug.LogError("Unexpected error: " + error.message);
                break;
        }
    }

    /// <summary>
    /// The account badge is activated after HideAllLoginSections, which deactivates it; reversing
    /// the order would leave the badge hidden.
    /// </summary>
    public void ShowHomeMenu() {
        HideAllLoginSections();

        _classSelectController.Hide();

        bloxelsLogoSmall.SetActive(false);
        bloxelsLogoLarge.SetActive(false);

        AccountBadge accountBadge = UserSessionPrefs.GetAccountBadge();

        EduAccountBadge.Instance.Activate(accountBadge);

       sideHomeMenu.gameObject.SetActive(true);

       scrollyBackground.ShowBlue();

        _controller.TurnOffNavMenu();
    }

    /// <summary>
    /// Shows the welcome panel by setting its scale to one.
    /// </summary>
    public void HandleHelpPressed() {
        WelcomeMenu.transform.localScale = Vector3.one;

    }

    /// <summary>
    /// Leaves the class list, logos, side menu and background alone; callers handle those
    /// themselves.
    /// </summary>
    public void HideAllLoginSections() {
        EduAccountBadge.Instance.DeActivate();
        classPinEntryController.gameObject.SetActive(false);
        eduUserSelectController.gameObject.SetActive(false);
        eduPasswordEntryController.gameObject.SetActive(false);
        eduTeacherLoginController.gameObject.SetActive(false);
        backButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets only the screens and colours back to the PIN entry; the saved session prefs are not
    /// cleared here.
    /// </summary>
    public void HandleLogout() {

        sideHomeMenu.Close();

        scrollyBackground.ShowWhite();

        eduBackground.color = UIColorBank.whiteLight;

        bloxelsLogoSmall.SetActive(true);

        ShowClassPinEntry();
    }

    /// <summary>
    /// The back button is made visible only by the user picker, password and teacher login screens,
    /// and HideAllLoginSections hides it again, so these three steps are the ones that reach it.
    /// </summary>
    public void HandleBackButtonPressed() {

        HideAllLoginSections();

        if (currentStep == Step.SelectUser) {
            ShowClassPinEntry();
        }
        else if (currentStep == Step.EnterStudentPassword) {
            // Empties the four digits so a different student starts from a clean pad.
            eduPasswordEntryController.ResetAllPasswordSlots();
            ShowEduUserSelect();
            EduAccountBadge.Instance.DeActivate();

        } else if (currentStep == Step.TeacherLogin) {
            ShowClassPinEntry();
            // Set after ShowClassPinEntry so the purple from ShowTeacherLogin is replaced.
            eduBackground.color = UIColorBank.whiteLight;
        }
    }

    /// <summary>
    /// Leaves for the onboarding gameplay scene without creating a session.
    /// </summary>
    private void ShowDemoGames() {
        BloxelsSceneManager.Instance.GoTo(SceneName.OnboardingGameplay);
    }
}
