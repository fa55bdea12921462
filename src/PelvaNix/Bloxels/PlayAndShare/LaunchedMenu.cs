/*
 * Shows the result of a publish: the game's title, hero, cartridge colour and cartridge art. Once
 * ShowUIDelayed is called with the game's coordinate, it also shows a code and URL built from it.
 * The code and URL fields are filled at once, but the controls in _postLaunchUI only appear after
 * a fixed wait. Copy buttons put a field's text on the clipboard and show a matching "copied"
 * marker. Share hands the code and title to the NotificationCenter, and Done sets a flag on
 * AppStateManager and reloads the PlayAndShare scene.
 */
using PelvaNix.Utilities;
using System.Collections;
using TMPro;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class LaunchedMenu : StepMenu {
    [SerializeField]
    private TextMeshProUGUI _gameTitleLabel;
    [SerializeField]
    private TextMeshProUGUI _actionDescription;
    [SerializeField]
    private TMP_InputField _gameCode;
    [SerializeField]
    private TMP_InputField _gameURL;
    [SerializeField]
    private UIInteractable _gameCodeCopyButton;
    [SerializeField]
    private UIInteractable _gameURLCopyButton;
    [SerializeField]
    private UIInteractable _shareButton;
    [SerializeField]
    private GameObject _copiedCodeText;
    [SerializeField]
    private GameObject _copiedURLText;
    [SerializeField]
    private Image _cartridgeBGImage;
    [SerializeField]
    private SpriteRenderer _cartSpriteRenderer;
    [SerializeField]
    private SpriteArray _cartridgeArtOptions;
    [SerializeField]
    private Image _characterImage;
    [SerializeField]
    private GameObject[] _postLaunchUI;
    private const string COPIED_TEXT = "Copied!";
    private const float SHOW_COPIED_DURATION = 1f;
    /// <summary>
    /// Seconds between ShowUIDelayed being called and the post-launch controls appearing.
    /// </summary>
    private const float SECONDS_TO_WAIT_FOR_UI = 8.25f;
    private const string UPDATED_GAME_TEXT = "has been updated in the Arcade.";

    private NotificationCenter Notifications {
      get {
        return SingletonComponent<NotificationCenter>.Instance;
      }
    }

    protected override void OnEnable() {
      completeButton.OnClick += HandleDonePressed;
      _gameCodeCopyButton.OnClick += CopyCodeToClipboard;
      _gameURLCopyButton.OnClick += CopyURLToClipboard;
      _shareButton.OnClick += HandleShareClick;
    }

    protected override void OnDisable() {
      completeButton.OnClick -= HandleDonePressed;
      _gameCodeCopyButton.OnClick -= CopyCodeToClipboard;
      _gameURLCopyButton.OnClick -= CopyURLToClipboard;
      _shareButton.OnClick -= HandleShareClick;
    }

    private void Start() {
      _gameTitleLabel.text = controller.GetGameTitle();
      DisplayCurrentCharacter();
      DisplayCurrentBG();

      CartridgeOptions options = new CartridgeOptions(gameMetaData);
      // Cart art is applied only when the metadata's index is inside the sprite array; otherwise
      // the renderer keeps its current sprite.
      if (_cartridgeArtOptions.Value.Length > options.cartArt) {
         _cartSpriteRenderer.sprite = _cartridgeArtOptions[options.cartArt];
      }
    }

    private void HandleShareClick() {
      Notifications.ShareFreshlyPublishedGame(_gameCode.text, _gameTitleLabel.text, Share.Type.ArcadePublish);
    }

    private void HandleDonePressed() {
      // Set before GoTo, so the flag is already true when the PlayAndShare scene loads.
      AppStateManager.DidJustShareGame = true;
      SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.PlayAndShare);
    }

    public void DisplayCurrentCharacter() {
      _characterImage.sprite = controller.GetCharacterTexture();
    }

    public void DisplayCurrentBG() {
      _cartridgeBGImage.color = controller.GetCartridgeBGColor();
    }

    public void ShowUIDelayed(int[] gameCoordinate) {
      StartCoroutine(ShowUIDelayedCo(gameCoordinate));
    }

    private IEnumerator ShowUIDelayedCo(int[] gameCoordinate) {
      // Convert game coordinate values to strings, concatonate, and set as gamecode
      string gameCode = gameCoordinate[0].ToString() + gameCoordinate[1].ToString();
      // The code is the first two coordinate values written one after the other; for example, {12,
      // 5} gives "125". Any values after index 1 are ignored.
      _gameCode.text = gameCode;
      _gameURL.text = "games.example/" + gameCode;

      //show UI for copying game coords after delay
      yield return new WaitForSeconds(SECONDS_TO_WAIT_FOR_UI);
      foreach (GameObject o in _postLaunchUI) {
        o.SetActive(true);
      }
    }

    private void CopyCodeToClipboard() {
      if (ClipboardUtilities.Copy(_gameCode.text)) {
        // Only one marker is visible at a time, and neither changes if the copy reports failure.
        _copiedCodeText.SetActive(true);
        _copiedURLText.SetActive(false);
      }
    }

    private void CopyURLToClipboard() {
      if (ClipboardUtilities.Copy(_gameURL.text)) {
        _copiedCodeText.SetActive(false);
        _copiedURLText.SetActive(true);
      }
    }

    /// <summary>
    /// Shows "Copied!" in the field for SHOW_COPIED_DURATION seconds, then puts back the text that
    /// was passed in.
    /// </summary>
    private IEnumerator showCopiedTextForTMP(string originalText, TextMeshProUGUI tmpField) {
      string initialString = originalText;
      tmpField.SetText(COPIED_TEXT, true);
      yield return new WaitForSeconds(SHOW_COPIED_DURATION);
      tmpField.SetText(initialString, true);
    }
    
    public void ShowAlreadyPublishedUI() {
      _actionDescription.text = UPDATED_GAME_TEXT;
    }
  }

}
