/*
 * Drives the home navigation panel. Init stores the listener and loads the saved volumes into the
 * sliders, Open chooses which buttons the current session sees and shows the panel, and Close
 * hides it. Button clicks reach the listener only between ShowPanel, which adds the handlers, and
 * HidePanel, which removes them. The settings view hides the nav buttons and sends slider moves
 * straight to SoundManager while it is open. SaveSettings then writes the final slider values to
 * PrefsManager as strings.
 */
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public sealed class HomeNav : MonoBehaviour
	{
		[SerializeField] private UIInteractable _arcadeButton;
		[SerializeField] private UIInteractable _buildButton;
		[SerializeField] private UIInteractable _settingsButton;			
		[SerializeField] private UIVisibilityEffect _navButtonGroup;			
		[SerializeField] private AnchoredPositionShowable _panelShowable;
		
		[Space]
		[Header("Settings")]
		[SerializeField] private UIVisibilityEffect _settingsPanel;
		[SerializeField] private Slider _musicSlider;
		[SerializeField] private Slider _sfxSlider;
		[SerializeField] private UIInteractable _saveButton;
		
		
		/// <summary>
		/// Set by Init, which must run before ShowPanel or HidePanel because both build delegates
		/// from it.
		/// </summary>
		private IHomeNavListener _controller;

		public void Init( IHomeNavListener listener )
		{
			_controller = listener;
			SetupSliders();
		}
		
		/// <summary>
		/// Defaults to true, and only an active edu session lets the classroom's arcadeEnabled flag
		/// decide.
		/// </summary>
		private bool CanShowArcadeButton()
		{
			bool shouldShowArcadeButton = true;

			if (UserSessionPrefs.HasActiveEduSession())
			{
				shouldShowArcadeButton = UserSessionPrefs.Classroom.arcadeEnabled;
			}

			return shouldShowArcadeButton;
		}

		private void ActivatePertinentButtons()
		{
			if ( !UserSessionPrefs.HasActiveSession() )
			{
				_arcadeButton.gameObject.SetActive( CanShowArcadeButton() );
			}
			else
			{
				// Non-student roles fall to the empty default, which leaves the arcade button's
				// active state as it was.
				switch ( UserSessionPrefs.Role )
				{
					case UserSessionPrefs.UserRole.Student:
						_arcadeButton.gameObject.SetActive( CanShowArcadeButton() );
						break;
					default: ;
						break;
				}
			}
		}

		private void SubscribePanelControls()
		{
			_buildButton.OnClick += _controller.OnBuilderButtonClicked;
			_arcadeButton.OnClick += _controller.OnArcadeButtonClicked;
			_settingsButton.OnClick += _controller.OnSettingsButtonClicked;
			_saveButton.OnClick += _controller.OnSettingsSaveClicked;
		}

		private void UnsubscribePanelControls()
		{
			_buildButton.OnClick -= _controller.OnBuilderButtonClicked;
			_arcadeButton.OnClick -= _controller.OnArcadeButtonClicked;
			_settingsButton.OnClick -= _controller.OnSettingsButtonClicked;
			_saveButton.OnClick -= _controller.OnSettingsSaveClicked;
		}

		public void Open()
		{
			ActivatePertinentButtons();
			ShowPanel();
		}

		public void Close()
		{
			HidePanel();
		}

		public void ShowPanel()
		{
			_panelShowable.Show();
			// Each call adds the four handlers once more, and HidePanel removes one copy of each.
			SubscribePanelControls();
		}

		public void HidePanel()
		{
			_panelShowable.Hide();
			UnsubscribePanelControls();
		}
		
		/// <summary>
		/// min and max are set before value, so the Slider clamps the loaded volume into 0–1. A
		/// stored string that won't parse leaves the slider at its current value.
		/// </summary>
		private void SetupSliders()
		{
			_sfxSlider.minValue = 0;
			_musicSlider.minValue = 0;
			
			_sfxSlider.maxValue = 1;
			_musicSlider.maxValue = 1;

			float soundVolume;
			if (float.TryParse(PrefsManager.PreferredSFXVolume, out soundVolume))
			{
				_sfxSlider.value = soundVolume;
			}

			float musicVolume;
			if (float.TryParse(PrefsManager.PreferredMusicVolume, out musicVolume))
			{
				_musicSlider.value = musicVolume;
			}
		}

		public void OpenSettings()
		{
			_navButtonGroup.Hide();
			_settingsPanel.Show();
			
			// While the panel is open, every slider move goes live to SoundManager, and
			// SaveSettings removes these listeners.
			_sfxSlider.onValueChanged.AddListener(HandleSFXAdjust);
			_musicSlider.onValueChanged.AddListener(HandleMusicAdjust);
		}

		public void SaveSettings()
		{
			_navButtonGroup.Show();
			_settingsPanel.Hide();

			// Written with the current culture's ToString, which matches the float.TryParse that
			// SetupSliders uses to read it back.
			PrefsManager.PreferredMusicVolume = _musicSlider.value.ToString();
			PrefsManager.PreferredSFXVolume = _sfxSlider.value.ToString();
			
			_sfxSlider.onValueChanged.RemoveListener(HandleSFXAdjust);
			_musicSlider.onValueChanged.RemoveListener(HandleMusicAdjust);
		}

		private void HandleMusicAdjust(float val)
		{
			SoundManager.Instance.musicVolume = val;
		}

		private void HandleSFXAdjust(float val)
		{
			SoundManager.Instance.sfxVolume = val;
		}

		public void ShowButtons( bool shouldShow )
		{
			// The arcade button appears only when shouldShow is true and CanShowArcadeButton also
			// allows it.
			_arcadeButton.gameObject.SetActive( shouldShow ? CanShowArcadeButton() : false );
			_buildButton.gameObject.SetActive( shouldShow );
			_settingsButton.gameObject.SetActive( shouldShow );
		}
	}
}
