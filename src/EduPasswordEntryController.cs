/*
 * Runs the four-digit student password screen, for both creating a password and logging in. The
 * number pad writes digits into four slots, and Next joins them into one string and sends it to
 * the data service. A successful login fetches the student and passes it to
 * EduLoginController.SetStudentSession. Errors come back to HandleServerError, which shows a
 * message in the welcome line or opens the log-out-others dialog. Next's handler is removed while
 * a request is out and added again when it ends, so one press sends one request.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels;
using DG.Tweening;
using TMPro;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.Login;

public class EduPasswordEntryController : MonoBehaviour, IHandleServerError, IStudentPasswordListener
{
    /// <summary>
    /// Set by EduLoginController.Awake; provides the selected user, the session hand-off and
    /// logout.
    /// </summary>
    [HideInInspector]public EduLoginController controller;
    [SerializeField] UILogoutOthersDialog logoutOthersDlg;
    public TextMeshProUGUI welcomePhrase;

    public StudentPasswordSlot slot1;
    public StudentPasswordSlot slot2;
    public StudentPasswordSlot slot3;
    public StudentPasswordSlot slot4;

    public Image avatarArt;

    public PelvaNix.Bloxels.Login.NumberPad numberPad;

    public UIInteractable darkOverlay;

    /// <summary>
    /// Set by EduLoginController.ShowEduPasswordEntry before the screen opens; it picks which
    /// request Next sends.
    /// </summary>
    [HideInInspector]public bool isSettingPassword;

    
    [SerializeField] UIButton nextButton;
    [SerializeField] TextMeshProUGUI nextButtonText;
    public Image nextButtonCover;
    [SerializeField] Image _raycastBlocker;

    /// <summary>
    /// Kept between calls so the log-out-others retry can resend the same digits.
    /// </summary>
    string passwordEntry;
    
    public NotificationCenter Notifications { get {return SingletonComponent<NotificationCenter>.Instance;} }

    // Start is called before the first frame update

    void Start()
    {
        // Next is subscribed once here and unsubscribed in OnDestroy; between those,
        // HandleNextButtonPressed and its callbacks remove and re-add it.
        logoutOthersDlg.Hide();
        nextButton.OnClick += HandleNextButtonPressed;
    }

    // The pad drops its buttons' handlers when it is hidden with this screen, so it is joined each
    // time the screen shows.
    void OnEnable() {
        numberPad.Init(this);
    }

    public void SetState(bool visible, Sprite avatarSprite, Color welcomePhraseColor, string welcomePhraseText ) {
        gameObject.SetActive(visible);
        avatarArt.sprite = avatarSprite;
        welcomePhrase.color = welcomePhraseColor;
        welcomePhrase.text = welcomePhraseText;
    }

    void OnDestroy() {
        logoutOthersDlg.Hide();
        logoutOthersDlg.OnSelection -= onLogoutOthersSelection;
        nextButton.OnClick -= HandleNextButtonPressed;       

    }

    /// <summary>
    /// Removing the handler first stops a second press from sending a duplicate request before the
    /// first one answers.
    /// </summary>
    public void HandleNextButtonPressed() {
        
        nextButton.OnClick -= HandleNextButtonPressed;
        
        // Joins the four slot values in order; slots reading 3, 1, 4 and 1 give "3141".
        passwordEntry = slot1.value.ToString() + slot2.value.ToString() + slot3.value.ToString() + slot4.value.ToString();
        
        if (isSettingPassword) {
            
            // After a password is set, the flag is cleared, Next is rejoined and shows OK, and the
            // slots are kept, so the next press logs in with the same digits. The back button is
            // scaled to zero so the student cannot leave at that point.
            ServicesManager.Instance.DataService.SetStudentPassword(controller.user._id, passwordEntry, () =>{
                welcomePhrase.text = "Password Set!";
                welcomePhrase.transform.DOScale(2, UIAnimationManager.speedMedium).SetEase(Ease.OutBack);
                _raycastBlocker.gameObject.SetActive(true);
                nextButtonText.text = "OK";
                isSettingPassword = false;
                nextButton.OnClick += HandleNextButtonPressed;

                controller.backButton.transform.localScale = Vector3.zero;

            }, (error) =>
            {
                // The slots are left filled so the student can press Next again to retry.
                HandleServerErrorWithMessage(error, "There was a problem setting your password. You can try again or restart the app if the problem continues\n" +
                "Error : " + error.message);
                nextButton.OnClick += HandleNextButtonPressed;
            });
        } else {

            // The first try does not log out other sessions; if the server answers
            // AccountActiveError, HandleServerError asks the student whether to do so.
            ServicesManager.Instance.DataService.LoginStudent(controller.user.username, passwordEntry, UserSessionPrefs.ClassCode, false,
                    onLoginResponse, HandleServerError);         
            
        }
    }
    
    // Login Methods //
    private void LoginStudent(string username, string password, bool logoutOthers, System.Action<LoginResponse> callback) {
        ServicesManager.Instance.DataService.LoginStudent(username, password, UserSessionPrefs.ClassCode, logoutOthers, callback, HandleServerError);         
    }

    /// <summary>
    /// A response without success carries its own ServerError and goes through the same handler as
    /// a failed call.
    /// </summary>
    private void onLoginResponse(LoginResponse response) {
        if (response.success) {
            string userId = response.securityInfo.user;
            ServicesManager.Instance.DataService.GetUserById(userId, onStudentFetchSuccess, HandleServerError);
        } else {
            HandleServerError(response.serverError);
        }
    }

    /// <summary>
    /// Next is rejoined before the hand-off; the classroom comes from the one saved at PIN entry.
    /// </summary>
    private void onStudentFetchSuccess(User student) {
        nextButton.OnClick += HandleNextButtonPressed;
        controller.SetStudentSession(student, UserSessionPrefs.Classroom);
    }

    /// <summary>
    /// Unsubscribes first so the handler added in HandleServerError runs only once for each time
    /// the dialog is shown. Yes logs in again and ends other sessions; No clears the digits and
    /// logs out to the PIN screen.
    /// </summary>
    private void onLogoutOthersSelection(bool logoutOthers) {

        logoutOthersDlg.OnSelection -= onLogoutOthersSelection;
        logoutOthersDlg.Hide();

        if (logoutOthers) {
            LoginStudent(controller.user.username, passwordEntry, true, onLoginResponse);
        } else {
            ResetAllPasswordSlots();
            controller.HandleLogout();
        }
    }

    /// <summary>
    /// Puts the cover back over Next and selects the first slot for the next digit.
    /// </summary>
    public void ResetAllPasswordSlots() {
        slot1.Reset();        
        slot2.Reset();        
        slot3.Reset();        
        slot4.Reset();

        nextButtonCover.transform.localScale = Vector3.one;
        OnInputFieldSelect(0);
    }

    // The number pad's digits, as on the newer PIN panel: a digit goes into the selected slot (a
    // slot is selected by a click on it), the slots are checked, and the next slot is selected.
    public StudentPasswordSlot[] Slots { get { return new[] { slot1, slot2, slot3, slot4 }; } }
    /// <summary>
    /// Index 0 to 3 into Slots, the slot the next pad digit goes into.
    /// </summary>
    int _selectedSlot;

    /// <summary>
    /// Slots builds a new array on each read, so the loop and the indexer each see the same four
    /// fields in the same order.
    /// </summary>
    public void OnInputFieldSelect(int index) {
        _selectedSlot = index;
        foreach (var slot in Slots) slot.HideOutline();
        Slots[index].ShowOutline();
        numberPad.ShiftIndicator(index);
    }

    /// <summary>
    /// Min keeps the index at 3, so once the last slot is selected, further digits overwrite it
    /// instead of running past the end.
    /// </summary>
    public void OnNumberPadInput(int value) {
        Slots[_selectedSlot].EstablishNewValue(value);
        OnInputFieldSelect(Mathf.Min(_selectedSlot + 1, Slots.Length - 1));
    }

    // The rest of the listener is the newer panel's: this screen is a panel of the scene and has
    // its own buttons.
    GameObject IStudentPasswordListener.StudentPasswordPanelPrefab { get { return null; } }
    GameObject IStudentPasswordListener.OverlayContainer { get { return null; } }
    void IStudentPasswordListener.InstantiateStudentPasswordPanel(GameObject panel, GameObject container, UserMeta userMeta, bool shouldSetPassword) { }
    void IStudentPasswordListener.OnPasswordPanelBackPressed() { }
    void IStudentPasswordListener.OnPasswordPanelDismiss() { }
    void IStudentPasswordListener.OnInputFieldSelectNext() { }
    void IStudentPasswordListener.OnStudentPasswordCreate(string pin, UserMeta userMeta) { }
    void IStudentPasswordListener.OnStudentPasswordSubmit(string pin, UserMeta userMeta) { }

    /// <summary>
    /// A slot whose value is 0 or less counts as empty and keeps the cover over Next.
    /// </summary>
    public void CheckIfSlotsAreFull() {
        if (slot1.value > 0 && slot2.value > 0 && slot3.value > 0 && slot4.value > 0) {
            nextButtonCover.transform.localScale = Vector3.zero;
        } else {
            nextButtonCover.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// If the notification center handles the error as a connection problem, only Next is rejoined
    /// and the welcome line is left unchanged.
    /// </summary>
    public void HandleServerError(ServerError errorResponse) {

        if (!Notifications.TryConnectionMessaging(errorResponse)) {

            string type = errorResponse.error.type;
            string message = errorResponse.message;

            // This error means the password was accepted but the account is in use elsewhere. The
            // slots are kept so the retry can reuse passwordEntry.
            if (type == "AccountActiveError") {
                Debug.Log("Login succeeded, but must be called again with logout others set to true");
                logoutOthersDlg.Show();
                logoutOthersDlg.OnSelection += onLogoutOthersSelection;

                nextButton.OnClick += HandleNextButtonPressed;
            } else {
                welcomePhrase.color = UIColorBank.redMedium;
                switch (type) {
                    case "AuthenticationError":
                        welcomePhrase.text = "Invalid Password";
                        break;
                    case "AccountOutOfDateError":
                        welcomePhrase.text = "Your account is out of date";
                        break;
                    case "AccountLockedError":
                        welcomePhrase.text = "Your account has been locked";
                        break;
                    case "NotFoundError":
                        welcomePhrase.text = "User not found";
                        break;
                    case "MissingFieldError":
                        welcomePhrase.text = "Missed something on the login form";
                        //So i don't think it's perfect yet, but we sometimes get this error if there is an expired session. 
                        //I don't know of a way to properly check connection validity offline, only sleep and wake on the device
                        //Hard reset back to home.
                        if (string.IsNullOrEmpty(UserSessionPrefs.ClassCode))
                        {
                            // This branch returns before the slots are reset and before Next is
                            // rejoined, because the user is sent back home.
                            welcomePhrase.text = "Something went wrong, please start over.";
                            Notifications.NotifyUserLogoutAndReturnHome();
                            return;
                        }
                        break;
                    default:
                        welcomePhrase.text = "Unexpected Error";
                        break;
                }

                // Every other error clears the digits and rejoins Next so the student can enter
                // the password again.
                ResetAllPasswordSlots();
                nextButton.OnClick += HandleNextButtonPressed;
            }
        } else {
            nextButton.OnClick += HandleNextButtonPressed;
        }
    }
    /// <summary>
    /// Passes the text to the notification center; the welcome line and slots are left unchanged.
    /// </summary>
    public void HandleServerErrorWithMessage(ServerError error, string message) {
        Notifications.DefaultServerErrorHandlerWithMessage(error, message);
    }
    
}
