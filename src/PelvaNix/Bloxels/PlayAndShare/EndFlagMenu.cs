/*
 * Sets up the end-flag step once, on Start, by counting the end flags the controller reports and
 * choosing a title, alert icon and button layout to match. EstablishRelevantUI is only called from
 * Start, so later changes to the flag count do not update this menu while it exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class EndFlagMenu : StepMenu {
    private string _noEndFlagTitle = "This game does not have an Endflag!";
    private string _oneEndFlagTitle = "This game has an Endflag!";
    private string _mulitpleEndFlagsTitle = "More than 1 Endflag was found in your game!";
    [SerializeField]
    private UIInteractable _cancelAndEditButton;
    [SerializeField]
    private TextMeshProUGUI _textTitle;
    [SerializeField]
    private Image _alertIcon;

    private void Start() {
      EstablishRelevantUI();
    }

    /// <summary>
    /// Every branch hides the cancel-and-edit button and shows the complete button, so the step can
    /// be finished whatever the count. Only the zero-flag case shows the alert icon.
    /// </summary>
    private void EstablishRelevantUI() {
      var endflagCount = controller.GetEndflags().Count;

      if (endflagCount == 0) {
        _textTitle.text = _noEndFlagTitle;
        _alertIcon.gameObject.SetActive(true);
        _cancelAndEditButton.gameObject.SetActive(false);
        completeButton.gameObject.SetActive(true);
      } else
      if (endflagCount == 1) {
        _textTitle.text = _oneEndFlagTitle;
        _alertIcon.gameObject.SetActive(false);
        _cancelAndEditButton.gameObject.SetActive(false);
        completeButton.gameObject.SetActive(true);
      } else
      if (endflagCount > 1) {
        _textTitle.text = _mulitpleEndFlagsTitle;
        _alertIcon.gameObject.SetActive(false);
        _cancelAndEditButton.gameObject.SetActive(false);
        completeButton.gameObject.SetActive(true);
      }
    }
  }

}
