/*
 * Shows the cartridge about to be published, a status light that blinks while the menu is enabled,
 * and an error line the caller can set when publishing fails. Disabling the menu clears the error
 * and stops the blinking.
 */
using System.Collections;
using PelvaNix.Bloxels.Editor2;
using TMPro;
using UnityEngine;

using UnityEngine.UI;


namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class ReadyToLaunchMenu : StepMenu {
    private const string COULD_NOT_PUBLISH_MESSAGE = "Could not publish Game";
    private const float BLINK_RATE = 0.5f;
    [SerializeField]
    private GameObject _blinkingLight;
    [SerializeField]
    private TextMeshProUGUI _errorMessage;
    [SerializeField]
    private UIGameCart _cartridge;

    public override void Init(IStepMenuListener stepMenuListener, ShareFlowStep step, DataStructures.GameMetaData gameMetaData) {
      base.Init(stepMenuListener, step, gameMetaData);
      // The cartridge is drawn here at Init; UpdateCartridge redraws it if the metadata changes
      // later.
      _cartridge.Initialize(new CartridgeOptions(gameMetaData));
    }

    private void OnEnable() {
      base.OnEnable();
      StartCoroutine("BlinkLight");
    }

    private void OnDisable() {
      base.OnDisable();
      HideErrorMessage();
      StopCoroutine("BlinkLight");
    }

    public void UpdateCartridge() {
      _cartridge.Initialize(new CartridgeOptions(gameMetaData));
    }

    public void ShowErrorMessage() {
      _errorMessage.text = COULD_NOT_PUBLISH_MESSAGE;
    }

    private void HideErrorMessage() {
      _errorMessage.text = "";
    }

    /// <summary>
    /// One cycle is 0.5 s on, then 0.5 s off. The coroutine restarts itself by name, which is what
    /// lets StopCoroutine("BlinkLight") in OnDisable end it.
    /// </summary>
    private IEnumerator BlinkLight() {
      _blinkingLight.SetActive(true);
      yield return new WaitForSeconds(BLINK_RATE);
      _blinkingLight.SetActive(false);
      yield return new WaitForSeconds(BLINK_RATE);
      StartCoroutine("BlinkLight");
    }
  }

}
