/*
 * Runs the home screen panel. Its buttons load the editor or arcade scene or open age gates for
 * two web pages, and two sliders set music and effects volume, saved through PrefsManager as
 * strings. Awake sets up the sliders, gate URLs, logo and button visibility once, and OnEnable and
 * OnDisable add and remove the same handlers in pairs. Open and Close show or hide the tap overlay
 * by scaling it between one and zero, and show or hide the panel with it.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;

public class HomeMenu : MonoBehaviour
{
    [SerializeField] private UITapOverlay _uiTapOverlay;
    [SerializeField] private UIInteractable _builderButton;
    [SerializeField] private UIInteractable _arcadeButton;
    [SerializeField] private UIMoveable _homePanel;
    [Space]
    [Header("Settings")]
    [SerializeField] private Slider _musicSlider;
    [SerializeField] private Slider _sfxSlider;

    private bool _isOpen = false;
    [SerializeField] private Transform proTipMenu;
    [SerializeField] private Transform teacherInfoMenu;

    [SerializeField] private UIButton _captureStationInfoButton;
    [SerializeField] private UIButton _goToHubButton;
    [SerializeField] private EduAgeGate _hubAgeGate;
    [SerializeField] private EduAgeGate _captureStationAgeGate;
    [SerializeField] private GameObject _consumerBloxelsLogoContainer;
    [SerializeField] private GameObject _eduBloxelsLogoContainer;

    private const string HUB_URL = "https://hub.makerapp.example/#login";
    private const string CAPTURE_STATION_URL = "http://www.makerapp.example/capture/";

    private void Awake()
    {
        // SetupSliders runs here, before OnEnable adds the slider listeners, so loading the saved
        // values does not call the volume handlers and write the values back.
        SetupSliders();
        _hubAgeGate.url = HUB_URL;
        _captureStationAgeGate.url = CAPTURE_STATION_URL;
        EstablishLogos();
        ActivatePertinentButtons();
    }

    private void OnEnable()
    {
        _builderButton.OnClick += HandleBuildButtonPressed;
        _arcadeButton.OnClick += HandleExploreButtonPressed;
        _captureStationInfoButton.OnClick += HandleCaptureStationButtonPressed;
        _goToHubButton.OnClick += HandleGoToHubButtonPressed;
        _sfxSlider.onValueChanged.AddListener(HandleSFXAdjust);
        _musicSlider.onValueChanged.AddListener(HandleMusicAdjust);
    }

    private void OnDisable()
    {
        _builderButton.OnClick -= HandleBuildButtonPressed;
        _arcadeButton.OnClick -= HandleExploreButtonPressed;
        _captureStationInfoButton.OnClick -= HandleCaptureStationButtonPressed;
        _goToHubButton.OnClick -= HandleGoToHubButtonPressed;
        _sfxSlider.onValueChanged.RemoveListener(HandleSFXAdjust);
        _musicSlider.onValueChanged.RemoveListener(HandleMusicAdjust);
    }

    private void ActivatePertinentButtons()
    {
        // With no session the arcade button is shown. A student sees it only if the classroom has
        // arcade enabled, and any other role with a session keeps its current state.
        if (!UserSessionPrefs.HasActiveSession())
            _arcadeButton.gameObject.SetActive(true);
        else
        {
            if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
                _arcadeButton.gameObject.SetActive(UserSessionPrefs.Classroom.arcadeEnabled);
        }
    }

    public void Open()
    {
        // Rechecked on every open so that a session or classroom change since Awake applies.
        ActivatePertinentButtons();
        _uiTapOverlay.transform.localScale = Vector3.one;
        ShowPanel();
    }

    public void Close()
    {
        _uiTapOverlay.transform.localScale = Vector3.zero;
        HidePanel();
    }

    public void ShowPanel()
    {
        _homePanel.Show();
    }

    public void HidePanel()
    {
        _homePanel.Hide();
    }
    
    private void SetupSliders()
    {
        _sfxSlider.minValue = 0;
        _musicSlider.minValue = 0;
        _sfxSlider.maxValue = 1;
        _musicSlider.maxValue = 1;

        float sfx;
        // If the stored string does not parse, for example when it is empty, the slider keeps its
        // serialized value. Parsing and ToString both use the current culture.
        if(Single.TryParse(PrefsManager.PreferredSFXVolume, out sfx))
        {
            _sfxSlider.value = sfx;
        }

        float music;
        if(Single.TryParse(PrefsManager.PreferredMusicVolume, out music))
        {
            _musicSlider.value = music;
        }
    }

    private void HandleBuildButtonPressed()
    {
        BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
    }

    private void HandleExploreButtonPressed()
    {
        BloxelsSceneManager.Instance.GoTo(SceneName.PlayAndShare);
    }

    private void HandleMusicAdjust(float val)
    {
        SoundManager.Instance.musicVolume = val;
        // The slider value equals val here. It is stored as a string, which SetupSliders parses
        // back on the next load.
        PrefsManager.PreferredMusicVolume = _musicSlider.value.ToString();
    }

    private void HandleSFXAdjust(float val)
    {
        SoundManager.Instance.sfxVolume = val;
        PrefsManager.PreferredSFXVolume = _sfxSlider.value.ToString();
    }

    public void ShowTeacherInfoMenu()
    {
        // Swaps two overlays by scale: teacher info is shown at full size and the pro tip is
        // hidden at zero.
        teacherInfoMenu.localScale = Vector3.one;
        proTipMenu.localScale = Vector3.zero;
    }

    private void HandleCaptureStationButtonPressed()
    {
        _captureStationAgeGate.Toggle();
    }

    private void HandleGoToHubButtonPressed()
    {
        _hubAgeGate.Toggle();
    }

    private void EstablishLogos()
    {
        // Exactly one logo container is active: the education logo during an education session,
        // the other logo otherwise.
        if(UserSessionPrefs.HasActiveEduSession())
        {
            _consumerBloxelsLogoContainer.SetActive(false);
            _eduBloxelsLogoContainer.SetActive(true);
        }
        else
        {
            _consumerBloxelsLogoContainer.SetActive(true);
            _eduBloxelsLogoContainer.SetActive(false);
        }
    }
}
