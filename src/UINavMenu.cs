/*
 * Runs a navigation menu. Open picks which buttons and logo suit the current session, turns on a
 * tap overlay and shows the panel. Tapping the overlay calls Close, which hides the overlay, the
 * log-in message and the panel. Panel controls (home, arcade, build, exit and both volume sliders)
 * are subscribed only while the panel is shown and are unsubscribed on hide. The overlay stays
 * subscribed for as long as the component is enabled. Slider values are loaded from stored
 * preferences in Awake, and each change is applied to the sound manager and saved back as text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using UnityEngine.Serialization;

public sealed class UINavMenu : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    private UITapOverlay _uiTapOverlay;
    [SerializeField]
    private UIInteractable _homeButton;
    [SerializeField]
    private UIInteractable _arcadeButton;
    [SerializeField]
    private UIInteractable _buildButton;
    [SerializeField]
    private UIInteractable _exitButton;

    [SerializeField]
    private GameObject _logInMessage;


    [SerializeField]
    private GameObject _consumerBloxelsLogoContainer;

    [SerializeField]
    private GameObject _eduBloxelsLogoContainer;
    
    [SerializeField]
    private GameObject _buildButtonContainer;

    [SerializeField]
    private GameObject _homeButtonContainer;

    [SerializeField]
    private GameObject _arcadeButtonContainer;

    [SerializeField]
    private AnchoredPositionShowable _panelShowable;

    [Space]
    [Header("Settings")]

    [SerializeField]
    private Slider _musicSlider;
    [SerializeField]
    private Slider _sfxSlider;
    #endregion


    private void Awake()
    {
        SetupSliders();
    }

    private void OnEnable()
    {
        SubscribeMainControls();
    }

    private void OnDisable()
    {
        UnSubscribeMainControls();
    }


    /// <summary>
    /// Without a session the arcade button is always shown. Students see it only if their classroom
    /// enables arcade, and other roles leave it as it was.
    /// </summary>
    private void ActivatePertinentButtons()
    {
        if (!UserSessionPrefs.HasActiveSession())
        {
            _arcadeButtonContainer.gameObject.SetActive(true);
            return;
        }

        if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
        {
            _arcadeButtonContainer.gameObject.SetActive(UserSessionPrefs.Classroom.arcadeEnabled);
        }
    }


    private void SubscribeMainControls()
    {
        // The overlay is wired here rather than with the panel controls, so a tap can close the
        // menu whenever this component is enabled.
        _uiTapOverlay.OnClick += Close;
    }

    private void UnSubscribeMainControls()
    {
        _uiTapOverlay.OnClick -= Close;
    }

    private void SubscribePanelControls()
    {
        _homeButton.OnClick += HandleHomeButtonPressed;

        _buildButton.OnClick += HandleBuildButtonPressed;

        _arcadeButton.OnClick += HandleArcadeButtonPressed;

        _sfxSlider.onValueChanged.AddListener(HandleSFXAdjust);
        _musicSlider.onValueChanged.AddListener(HandleMusicAdjust);
        // Application.Quit is added as a method group, and removing the same group later matches
        // it by method.
        _exitButton.OnClick += Application.Quit;
    }

    private void UnsubscribePanelControls()
    {
        _homeButton.OnClick -= HandleHomeButtonPressed;

        _buildButton.OnClick -= HandleBuildButtonPressed;

        _arcadeButton.OnClick -= HandleArcadeButtonPressed;

        _sfxSlider.onValueChanged.RemoveListener(HandleSFXAdjust);
        _musicSlider.onValueChanged.RemoveListener(HandleMusicAdjust);
        _exitButton.OnClick -= Application.Quit;
    }
    #region Visual
    public void Open()
    {
        ActivatePertinentButtons();
        EstablishLogos();
        _uiTapOverlay.gameObject.SetActive(true);

        ShowPanel();
    }

    public void Close()
    {
        _uiTapOverlay.gameObject.SetActive(false);
        _logInMessage.gameObject.SetActive(false);
        HidePanel();

    }

    public void ShowPanel()
    {
        _panelShowable.Show();
        // Each ShowPanel adds the handlers once more, so it has to be balanced by a HidePanel to
        // keep each handler from running more than once per event.
        SubscribePanelControls();
    }

    public void HidePanel()
    {
        _panelShowable.Hide();
        UnsubscribePanelControls();
    }

    #endregion

    private void SetupSliders()
    {
        // The range is fixed at 0 to 1 before the stored values are assigned, so the Slider clamps
        // any saved value outside that range.
        _sfxSlider.minValue = 0f;
        _musicSlider.minValue = 0f;
        _sfxSlider.maxValue = 1f;
        _musicSlider.maxValue = 1f;

        // Stored volumes are strings, and one that fails to parse leaves the slider unchanged.
        // Because listeners are added only in SubscribePanelControls, these assignments do not
        // call the adjust handlers.
        if (float.TryParse(PrefsManager.PreferredSFXVolume, out float sfxResult))
        {
            _sfxSlider.value = sfxResult;
        }
        if (float.TryParse(PrefsManager.PreferredMusicVolume, out float musResult))
        {
            _musicSlider.value = musResult;
        }
    }

    private void HandleHomeButtonPressed()
    {
        // Pressing the button for the scene already shown closes the menu instead of reloading
        // that scene.
        if (BloxelsSceneManager.CurrentScene != SceneName.Home)
        {
            BloxelsSceneManager.Instance.GoTo(SceneName.Home);
            return;
        }
        else
        {
            Close();
        }
    }

    private void HandleArcadeButtonPressed()
    {
        if (BloxelsSceneManager.CurrentScene != SceneName.PlayAndShare)
        {
            BloxelsSceneManager.Instance.GoTo(SceneName.PlayAndShare);
            return;
        }
        else
        {
            Close();
        }

    }

    private void HandleBuildButtonPressed()
    {
        // Building needs a session. Without one, the log-in message appears and the menu stays
        // open; Close hides the message again.
        if (BloxelsSceneManager.CurrentScene != SceneName.EditorLayout)
        {
            if (UserSessionPrefs.HasActiveSession())
            {
                BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
                return;
            }
            else
            {
                _logInMessage.gameObject.SetActive(true);
            }
        }
        else
        {
            Close();
        }
    }

    private void SaveMusicVolume()
    {
        PrefsManager.PreferredMusicVolume = _musicSlider.value.ToString();
    }

    private void SaveSFXVolume()
    {
        PrefsManager.PreferredSFXVolume = _sfxSlider.value.ToString();
    }

    private void HandleMusicAdjust(float val)
    {
        // Each slider change sets the live volume and writes the preference immediately, so
        // dragging saves on every value change.
        SoundManager.Instance.musicVolume = val;
        SaveMusicVolume();
    }

    private void HandleSFXAdjust(float val)
    {
        SoundManager.Instance.sfxVolume = val;
        SaveSFXVolume();
    }
    
    
    private void EstablishLogos()
    {
        // An edu session shows the edu logo, and any other case, including no session, shows the
        // consumer logo. Exactly one of the two containers is active.
        if (UserSessionPrefs.HasActiveEduSession())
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
