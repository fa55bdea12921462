/*
 * Shows the current hero, background and music cover for the share flow, and lets the player open
 * the matching library or preview the chosen song. Button handlers are attached in OnEnable and
 * removed in OnDisable. Start fills the three images from the controller and records where the
 * play icon sits. OnDestroy hands the hero and background sprites back to the controller.
 * _isTestingMusic ties together the play/stop sprite, the icon's position and which track the
 * SoundManager plays, so both music handlers change all of them at once.
 */
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  public class GameSettingsMenu : StepMenu {
    [SerializeField]
    private UIInteractable _editHeroButton;
    [SerializeField]
    private UIInteractable _editBGButton;
    [SerializeField]
    private UIInteractable _editMusicButton;
    [SerializeField]
    private UIInteractable _testMusicButton;
    [SerializeField]
    private Image _characterImage;
    [SerializeField]
    private Image _bgImage;
    [SerializeField]
    private Image _musicImage;
    private IMusicLibraryListener _musicController;
    [SerializeField]
    private Image _playIcon;
    [SerializeField]
    private Sprite _playSprite;
    [SerializeField]
    private Sprite _stopSprite;
    /// <summary>
    /// Cached in Start, so the music handlers only move the icon between the two stored positions
    /// instead of recomputing them.
    /// </summary>
    private RectTransform _previewIconRect;
    private Vector2 _initialPreviewIconPosition;
    private Vector2 _stopIconPosition;
    /// <summary>
    /// True while the chosen song is previewing; during that time the icon shows the stop sprite
    /// and sits at _stopIconPosition.
    /// </summary>
    private bool _isTestingMusic;

    protected override void OnEnable() {
      base.OnEnable();
      _editHeroButton.OnClick += HandleEditHeroButtonPressed;
      _editBGButton.OnClick += HandleEditBGButtonPressed;
      _editMusicButton.OnClick += HandleEditMusicButtonPressed;
      _testMusicButton.OnClick += HandleTestMusicButtonPressed;
    }

    protected override void OnDisable() {
      base.OnDisable();
      _editHeroButton.OnClick -= HandleEditHeroButtonPressed;
      _editBGButton.OnClick -= HandleEditBGButtonPressed;
      _editMusicButton.OnClick -= HandleEditMusicButtonPressed;
      _testMusicButton.OnClick -= HandleTestMusicButtonPressed;
    }

    public override void CompleteStep() {
      base.CompleteStep();
    }

    private void OnDestroy() {
      controller.DespawnCharacterSprite(_characterImage);
      controller.DespawnBackgroundSprite(_bgImage);
    }

    private void Start() {
      DisplayCurrentCharacter();
      DisplayCurrentBG();
      DisplayCurrentMusicArt();

      _previewIconRect = _playIcon.GetComponent<RectTransform>();
      _initialPreviewIconPosition = _previewIconRect.anchoredPosition;
      // The stop sprite sits 2 units left of the play sprite. For example, a play icon at (10, 0)
      // gives a stop position of (8, 0).
      _stopIconPosition = new Vector2(_previewIconRect.anchoredPosition.x - 2f, _previewIconRect.anchoredPosition.y);
    }

    private void HandleEditHeroButtonPressed() {
      controller.OnCharacterLibraryOpen();
    }

    private void HandleEditBGButtonPressed() {
      controller.OnBackgroundLibraryOpen();
    }

    private void HandleEditMusicButtonPressed() {
      controller.OnMusicLibraryOpen();
      // Opening the music library ends any preview, restores editor music and resets the icon, so
      // a preview never carries over a change of song.
      if (_isTestingMusic) {
        _isTestingMusic = false;
        _playIcon.sprite = _playSprite;
        SingletonComponent<SoundManager>.Instance.PlayEditorMusic();
        _previewIconRect.anchoredPosition = _initialPreviewIconPosition;
      }
    }

    private void HandleTestMusicButtonPressed() {
      if (!_isTestingMusic) {
        _isTestingMusic = true;
        _playIcon.sprite = _stopSprite;
        SingletonComponent<SoundManager>.Instance.PlayMusic(controller.GetMusicChoice());
        _previewIconRect.anchoredPosition = _stopIconPosition;
      } else {
        _isTestingMusic = false;
        _playIcon.sprite = _playSprite;
        SingletonComponent<SoundManager>.Instance.PlayEditorMusic();
        _previewIconRect.anchoredPosition = _initialPreviewIconPosition;
      }
    }

    public void DisplayCurrentCharacter() {
      _characterImage.sprite = controller.GetCharacterTexture();
    }

    public void DisplayCurrentBG() {
      _bgImage.sprite = controller.GetBGTexture();
    }

    public void DisplayCurrentMusicArt() {
      _musicImage.sprite = controller.GetMusicTexture();
    }

    public void UpdateMusicCover(Sprite sprite) {
      _musicImage.sprite = sprite;
    }
  }

}
