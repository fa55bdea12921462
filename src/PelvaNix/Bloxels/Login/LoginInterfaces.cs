/*
 * Declares one listener per login-flow screen: help, purchase, intro, home navigation, arcade,
 * login choice, class code, registration, student and classroom selection, student PIN, email
 * login, forgot password, account badge and featured game info. Most panel listeners share a
 * pattern: a prefab property, an OverlayContainer, an Instantiate method that takes a panel and a
 * container, dismiss or back handlers, and input callbacks. One class can implement several of
 * them, because repeated members with identical signatures, such as OverlayContainer and
 * OnPanelSignUpClicked, are satisfied by a single member.
 */
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.PlayAndShare;
using UnityEngine;

namespace PelvaNix.Bloxels.Login
{
    /// <summary>
    /// Besides dismissing, the help panel forwards purchase buttons, math input attempts, code
    /// input and submit, and a personal login choice.
    /// </summary>
    public interface IHelpListener
    {
        GameObject HelpPanelPrefab { get; }
        GameObject OverlayContainer { get; }
        
        /// <summary>
        /// Instantiate takes the panel and container as arguments, separate from the
        /// HelpPanelPrefab and OverlayContainer properties, so a caller may pass those or any
        /// others.
        /// </summary>
        void InstantiateHelpPanel(GameObject panel, GameObject container);
        void OnHelpPanelDismiss();
        void OnPurchaseButtonClicked(PurchaseButtonType buttonType);
        void OnMathInputComplete(string attemptString);
        void OnGoButtonClicked();
        void OnPersonalLoginClicked();
        void OnCodeInput(string s);
        void OnCodeSubmit(string s);
    }

    /// <summary>
    /// The purchase interstitial handles dismiss, purchase, confirm and restore, a math input
    /// attempt, and an init error that carries a message string.
    /// </summary>
    public interface IPurchaseListener
    {
        GameObject IapInterstitialPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateIapPanel(GameObject panel, GameObject container);
        void OnIapPanelDismiss();
        void OnIapPurchaseClicked();
        void OnConfirmIapPurchaseClicked();
        void OnIapMathInputComplete(string attemptString);
        void OnIAPInitError(string message);
        void OnRestorePurchasesClicked();
    }

    /// <summary>
    /// The intro screen has no prefab or container; it only forwards button presses, including the
    /// purchase button type also used by IHelpListener.
    /// </summary>
    public interface IIntroListener
    {
        void OnHelpClicked();
        void OnLoginClicked();
        void OnSignUpClicked();
        void OnArcadeClicked();
        void OnPurchaseButtonClicked(PurchaseButtonType buttonType);
    }

    /// <summary>
    /// Home navigation has builder, arcade and settings buttons and a separate save for settings.
    /// </summary>
    public interface IHomeNavListener
    {
        GameObject HomeNavPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateHomeNav(GameObject panel, GameObject container);
        void OnBuilderButtonClicked();
        /// <summary>
        /// IArcadePanelListener declares the same signature, so a class implementing both handles
        /// the two with one method.
        /// </summary>
        void OnArcadeButtonClicked();
        void OnSettingsButtonClicked();
        void OnSettingsSaveClicked();
    }

    public interface IArcadePanelListener
    {
        GameObject ArcadePanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateArcadePanel(GameObject prefab, GameObject container);
        void OnArcadePanelDismiss();
        void OnArcadeButtonClicked();
        void OnPanelSignUpClicked();
    }

    /// <summary>
    /// Login choice picks student, educator or personal login, or sign up.
    /// </summary>
    public interface ILoginChoiceListener
    {
        GameObject LoginChoicePanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateLoginChoicePanel(GameObject panel, GameObject container);
        void OnLoginChoicePanelDismiss();
        void OnStudentLoginClicked();
        void OnEducatorLoginClicked();
        void OnPersonalLoginClicked();
        void OnPanelSignUpClicked();
    }

    /// <summary>
    /// OnClassCodeInput and OnClassCodeSubmit both take a code string, and back and dismiss are
    /// separate exits.
    /// </summary>
    public interface IClassCodeListener
    {
        GameObject ClassCodePanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateClassCodePanel(GameObject panel, GameObject container);
        void OnClassCodePanelBack();
        void OnClassCodePanelDismiss();
        void OnClassCodeInput(string codeString);
        void OnClassCodeSubmit(string classCode);
    }

    /// <summary>
    /// Registration receives a code at instantiation and again as the last OnRegisterSubmit
    /// argument.
    /// </summary>
    public interface IRegisterPanelListener
    {
        GameObject RegisterPanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateRegisterPanel(GameObject panel, GameObject container, string code);
        void OnRegisterDismissClicked();
        void OnRegisterBackClicked();
        
        /// <summary>
        /// Each field, including the repeated password, has its own input callback, separate from
        /// the combined submit.
        /// </summary>
        void OnRegisterEmailInput(string s);
        void OnRegisterUsernameInput(string s);
        void OnRegisterPasswordInput(string s);
        void OnRegisterPasswordInputAgain(string s);

        void OnRegisterSubmit(string username, string email, string password, string code);
    }

    /// <summary>
    /// Student selection is built from a Classroom; selecting an item and pressing next are
    /// separate callbacks that both receive the item.
    /// </summary>
    public interface IStudentSelectListener
    {
        GameObject StudentSelectPanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateStudentSelectPanel(GameObject panel, GameObject container, Classroom classroom);
        void OnStudentSelectPanelBack();
        void OnStudentSelectPanelDismiss();

        void OnStudentSelected(StudentSelectItem item);
        void OnStudentSelectNextClicked(StudentSelectItem item);
    }

    /// <summary>
    /// Classroom selection has the same shape as student selection but is built from an educator
    /// User.
    /// </summary>
    public interface IClassroomSelectListener
    {
        GameObject ClassroomSelectPanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateClassroomSelectPanel(GameObject panel, GameObject container, User educator);
        void OnClassroomSelectPanelBack();
        void OnClassroomSelectPanelDismiss();

        void OnClassroomSelected(ClassroomSelectItem item);
        void OnClassroomSelectNextClicked(ClassroomSelectItem item);
    }

    /// <summary>
    /// The password panel is built from user meta and a shouldSetPassword flag. Create and Submit
    /// are its two finishing callbacks, and both take the PIN string and the user meta.
    /// </summary>
    public interface IStudentPasswordListener
    {
        GameObject StudentPasswordPanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateStudentPasswordPanel(GameObject panel, GameObject container, UserMeta userMeta, bool shouldSetPassword);
        void OnPasswordPanelBackPressed();
        void OnPasswordPanelDismiss();
        /// <summary>
        /// Number pad values arrive as ints, and field focus moves either by explicit index or to
        /// the next field.
        /// </summary>
        void OnNumberPadInput(int value);
        void OnInputFieldSelect(int index);
        void OnInputFieldSelectNext();
        void OnStudentPasswordCreate(string pin, UserMeta userMeta);
        void OnStudentPasswordSubmit(string pin, UserMeta userMeta);
    }

    /// <summary>
    /// Email login is built with an isEducator flag, and OnForgotPasswordClicked also takes that
    /// flag.
    /// </summary>
    public interface IEmailPasswordLoginListener
    {
        GameObject EmailPasswordPanelPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateEmailLoginPanel(GameObject panel, GameObject container, bool isEducator);
        void OnEmailLoginDismissClicked();
        void OnEmailLoginBackClicked();

        void OnEmailInputComplete(string s);
        void OnPasswordInputComplete(string s);
        void OnEmailLoginSubmit(string email, string password);
        void OnForgotPasswordClicked(bool isEducator);
        void OnPanelSignUpClicked();
        /// <summary>
        /// TryGuestLogin and TryReconnectingToWebAndLogin take the same email and password pair as
        /// OnEmailLoginSubmit.
        /// </summary>
        void TryGuestLogin(string email, string password);
        void TryReconnectingToWebAndLogin(string email, string password);
    }

    /// <summary>
    /// The forgot password panel carries isEducator both at instantiation and in its back handler.
    /// </summary>
    public interface IForgotPasswordPanelListener
    {
        GameObject ForgotPasswordPrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateForgotPassword(GameObject panel, GameObject container, bool isEducator);
        void OnForgotPasswordDismissClicked();
        void OnForgotPasswordBackClicked(bool isEducator);
        void OnPanelSignUpClicked();
        void OnForgotPasswordEmailInput(string value);
        void OnForgotPasswordSubmit(string email);
    }

    /// <summary>
    /// The account badge only needs instantiating and a click handler.
    /// </summary>
    public interface IAccountBadgeListener
    {
        GameObject AccountBadgePrefab { get; }
        GameObject OverlayContainer { get; }

        void InstantiateAccountBadge(GameObject prefab, GameObject container);
        void OnBadgeClicked();
    }

    /// <summary>
    /// Featured game info forwards a single click.
    /// </summary>
    public interface IFeaturedGameInfoListener
    {
        void OnFeaturedGameInfoClicked();
    }
}
