/*
 * Lets the player name the game before publishing. Start loads the stored title into the input
 * field, and every edit is written straight back to the controller. While the title is empty or
 * "Untitled", the complete button is hidden and an alert is shown instead. Completing the step
 * saves the game metadata only if the field's text differs from the title read at Start.
 */
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class GameTitleMenu : StepMenu {
    private string _alertMessage = "Your game cannot be published with this title.\nPlease create a new title for this game.";
    [SerializeField]
    private TMP_InputField _gameTitleInputField;
    [SerializeField]
    private Image _alertIcon;
    [SerializeField]
    private TextMeshProUGUI _textBody;
    [SerializeField]
    private UIGameCart _cartridge;
    [SerializeField]
    private Image _cartridgeBG;
    /// <summary>
    /// Read in Start and compared in CompleteStep to decide whether a save is needed. Editing the
    /// title and then typing the same text back skips the save.
    /// </summary>
    private string _initialGameTitle;

    protected override void OnEnable() {
      base.OnEnable();
      _gameTitleInputField.onValueChanged.AddListener(HandleGameTitleChanged);
    }

    protected override void OnDisable() {
      base.OnDisable();
      _gameTitleInputField.onValueChanged.RemoveListener(HandleGameTitleChanged);
    }

    private void Start() {
      _initialGameTitle = controller.GetGameTitle();
      _gameTitleInputField.text = _initialGameTitle;
      DisplayCurrentCartridge();
      DetermineIfReadyToProceed();
    }

    private void HandleGameTitleChanged(string newTitle) {
      controller.SetGameTitle(newTitle);
      DetermineIfReadyToProceed();
    }

    private void DetermineIfReadyToProceed() {
      // Checks the controller's stored title rather than the field, so Start and each edit judge
      // the same value.
      if (controller.GetGameTitle() == "" || controller.GetGameTitle() == "Untitled") {
        completeButton.gameObject.SetActive(false);
        _alertIcon.gameObject.SetActive(true);
        _textBody.text = _alertMessage;
      } else {
        completeButton.gameObject.SetActive(true);
        _alertIcon.gameObject.SetActive(false);
        _textBody.text = "";
      }
    }

    public override void CompleteStep() {
      base.CompleteStep();
      if (_gameTitleInputField.text != _initialGameTitle) {
        SingletonComponent<AssetManager>.Instance.Save(gameMetaData);
      }
    }

    public void DisplayCurrentCartridge() {
      _cartridge.Initialize(new CartridgeOptions(gameMetaData));
    }

    public Color GetCartridgeBGColor() {
      return _cartridgeBG.color;
    }
  }

}
