/*
 * Controls the onboarding entry screens by switching between two containers. The slider container
 * holds the carousel; the welcome container's title and buttons change for each step. Each welcome
 * step turns off every step button and age gate, then enables its own subset and sets the title,
 * so no step leaves buttons from an earlier one visible. Back returns to the slider view and
 * closes both gates, while the login and demo buttons hand off to the scene manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using PelvaNix.Utilities;

public class OnboardingWelcomeMenuController : MonoBehaviour
{
    [SerializeField] private GameObject _welcomeMenuContainer = default;
    [SerializeField] private GameObject _sliderMenuContainer = default;

    [SerializeField] private Button _imATeacherButton = default;
    [SerializeField] private Button _imAStudentButton = default;
    [SerializeField] private Button _imAParentButton = default;
    [SerializeField] private Button _goToHubButton = default;
    [SerializeField] private Button _okStudentButton = default;
    [SerializeField] private Button _goToCoolDadPageButton = default;
    [SerializeField] private Button _playDemoButton = default;
    [SerializeField] private Button _backButton = default;

    [SerializeField] private Button _sliderLoginButton = default;
    [SerializeField] private Button _sliderSignUpButton = default;

    [SerializeField] private TextMeshProUGUI _title = default;

	[SerializeField] private EduAgeGate _teacherAgeGate;
	[SerializeField] private EduAgeGate _parentAgeGate;
	[SerializeField] private CarouselScroller carousel;

	// Private Vars
	private const string _welcomeTitle = "Which best describes you?";
    private const string _teacherTitle = "Have you already set up a class in the EDU Hub?";
    private const string _studentTitle = "Is your class already using Bloxels?";
    private const string _parentTitle = "Is your child already using Bloxels?";
    private const string _teacherSignUpTitle = "Bloxels is the most intuitive platform for creating games and stories... in any classroom.\n\n Learn more at edu.makerapp.example";
    private const string _studentSignUpTitle = "Ask your parent or teacher about signing up for\nBloxels\n\n Learn more at edu.makerapp.example";
    private const string _parentSignUpTitle = "Bloxels gives kids a platform to tell their own stories and show what they know by creating games.\n\n Learn more at edu.makerapp.example/parent";

	public const string HUB_LOGIN_PAGE = "http://edu.makerapp.example";
	public const string PARENT_INFO_PAGE = "http://edu.makerapp.example/parent";

	private bool _cameFromWelcomeScreen;

	private void Awake()
	{
		// The gate URLs are set in Awake, before OnEnable wires the buttons that toggle the gates.
		_teacherAgeGate.url = HUB_LOGIN_PAGE;
		_parentAgeGate.url = PARENT_INFO_PAGE;
	}

	private void Start()
    {
        // The screen always opens on the slider view with the carousel at its first item.
        HandleSceneLoaded();
    }

    private void OnEnable()
    {
        _imATeacherButton.onClick.AddListener(ShowTeacherSignUpMenu);
        _imAStudentButton.onClick.AddListener(ShowStudentSignUpMenu);
        _imAParentButton.onClick.AddListener(ShowParentSignUpMenu);
        _sliderLoginButton.onClick.AddListener(ShowLoginScreen);
        _sliderSignUpButton.onClick.AddListener(ShowWhoAreYouMenu);

        _playDemoButton.onClick.AddListener(GoToGameplayDemoMenu);
        _backButton.onClick.AddListener(HandleBackPressed);
        // The gate's Toggle is added as a method group. RemoveListener in OnDisable matches it by
        // target and method, so the new delegate created there removes this one.
        _goToHubButton.onClick.AddListener(_teacherAgeGate.Toggle);
        _okStudentButton.onClick.AddListener(HandleBackPressed);
        _goToCoolDadPageButton.onClick.AddListener(_parentAgeGate.Toggle);
    }

    private void OnDisable()
    {
        _imATeacherButton.onClick.RemoveListener(ShowTeacherSignUpMenu);
        _imAStudentButton.onClick.RemoveListener(ShowStudentSignUpMenu);
        _imAParentButton.onClick.RemoveListener(ShowParentSignUpMenu);
        _sliderLoginButton.onClick.RemoveListener(ShowLoginScreen);
        _sliderSignUpButton.onClick.RemoveListener(ShowWhoAreYouMenu);

        _playDemoButton.onClick.RemoveListener(GoToGameplayDemoMenu);
        _backButton.onClick.RemoveListener(HandleBackPressed);
        _goToHubButton.onClick.RemoveListener(_teacherAgeGate.Toggle);
        _okStudentButton.onClick.RemoveListener(HandleBackPressed);
        _goToCoolDadPageButton.onClick.RemoveListener(_parentAgeGate.Toggle);
    }

    public void ActivateWelcomeMenuContainer()
    {
        _welcomeMenuContainer.SetActive(true);
        _sliderMenuContainer.SetActive(false);
    }

    public void ActivateSliderMenuContainer()
    {
        _sliderMenuContainer.SetActive(true);
        _welcomeMenuContainer.SetActive(false);
		// Every switch back to the slider view resets the carousel to item 0.
		carousel.GoToButton(0);
	}

	private void ShowWhoAreYouMenu()
    {
        // ResetAllMenuButtons and ActivateWelcomeMenuContainer change different objects, so the
        // sign-up steps' reverse call order gives the same result.
        ResetAllMenuButtons();

        _imATeacherButton.gameObject.SetActive(true);
        _imAStudentButton.gameObject.SetActive(true);
        _imAParentButton.gameObject.SetActive(true);
        _backButton.gameObject.SetActive(true);

        _title.text = _welcomeTitle;

        ActivateWelcomeMenuContainer();
		// Moves the carousel to item 1 while the welcome container is shown. Returning through
		// HandleBackPressed sets it back to 0.
		carousel.GoToButton(1);
    }

    private void ShowTeacherSignUpMenu()
    {
        ActivateWelcomeMenuContainer();

        ResetAllMenuButtons();

        // The gate object is re-enabled because ResetAllMenuButtons turned it off, and its Toggle
        // is what the hub button calls.
        _teacherAgeGate.gameObject.SetActive(true);
        _goToHubButton.gameObject.SetActive(true);

        _backButton.gameObject.SetActive(true);

        _title.text = _teacherSignUpTitle;

        _cameFromWelcomeScreen = false;
    }

    private void ShowStudentSignUpMenu()
    {
        ActivateWelcomeMenuContainer();

        ResetAllMenuButtons();

        _backButton.gameObject.SetActive(true);
        _okStudentButton.gameObject.SetActive(true);
        _title.text = _studentSignUpTitle;

        _cameFromWelcomeScreen = false;
    }

    private void ShowParentSignUpMenu()
    {
        ActivateWelcomeMenuContainer();

        ResetAllMenuButtons();

        _parentAgeGate.gameObject.SetActive(true);
        _goToCoolDadPageButton.gameObject.SetActive(true);
        _backButton.gameObject.SetActive(true);
        _title.text = _parentSignUpTitle;

        _cameFromWelcomeScreen = false;
    }

    private void ShowLoginScreen()
    {
        // With no scene manager instance, nothing is saved or loaded and only a warning is logged.
        if (BloxelsSceneManager.Instance != null)
        {
            // The onboarding flag is written before the scene change, and only when that change
            // can happen.
            PlayerPrefs.SetInt("hasSeenOnboarding", 1);
            BloxelsSceneManager.Instance.GoTo(SceneName.Home);
        }
        else
        {
            Debug.LogWarning("Start from Init scene for this to work");
        }
    }

    private void GoToHub()
    {
        // Opens the page directly, without going through _teacherAgeGate.
        Application.OpenURL(HUB_LOGIN_PAGE);
    }

    private void GoToCoolDadPage()
    {
        Application.OpenURL(PARENT_INFO_PAGE);
    }

    private void GoToGameplayDemoMenu()
    {
        if (BloxelsSceneManager.Instance != null)
        {
            BloxelsSceneManager.Instance.GoTo(SceneName.OnboardingGameplay);
        }
        else
        {
            Debug.LogWarning("Start from GameInit scene for this button to work");
        }
    }

    private void HandleBackPressed()
    {
        // Returning resets the carousel to item 0 and hides both gates at once, whichever step was
        // open.
        ActivateSliderMenuContainer();
        _teacherAgeGate.HideImmediate();
        _parentAgeGate.HideImmediate();
    }

    /// <summary>
    /// Turns off every step button, the back button and both age gate objects. Each step calls this
    /// and then enables only its own buttons.
    /// </summary>
    private void ResetAllMenuButtons()
    {
        _imATeacherButton.gameObject.SetActive(false);
        _imAStudentButton.gameObject.SetActive(false);
        _imAParentButton.gameObject.SetActive(false);
        _goToHubButton.gameObject.SetActive(false);
        _okStudentButton.gameObject.SetActive(false);
        _goToCoolDadPageButton.gameObject.SetActive(false);
        _backButton.gameObject.SetActive(false);
        _teacherAgeGate.gameObject.SetActive(false);
        _parentAgeGate.gameObject.SetActive(false);
    }

    private void HandleSceneLoaded()
    {
        ActivateSliderMenuContainer();
    }
}
