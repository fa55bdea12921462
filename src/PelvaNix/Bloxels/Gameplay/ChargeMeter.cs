/*
 * Drives an on-screen jetpack charge bar. It copies a shared float variable into an image's fill
 * amount and tints the bar with the color of the first charge threshold the value falls below.
 * Game-state events decide when the bar is visible: it is shown when the player picks up a jetpack
 * or holds a passive one, animated out otherwise, and switched off at once when the game stops. A
 * static flag lets the meter appear as soon as it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.UI;
using PelvaNix.Bloxels;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.Gameplay;

namespace PelvaNix.Bloxels.Gameplay
{
  public class ChargeMeter : MonoBehaviour
  {
    /// <summary>
    /// Consumed once: OnEnable clears it and shows the meter, so setting it affects only the next
    /// enable.
    /// </summary>
    public static bool ShowAtGameStart;

    [SerializeField]
    private RectTransform _selfRect = null;
    [SerializeField]
    private Image _juiceBar = null;
    [SerializeField]
    private Image _background = null;
    [SerializeField]
    private FloatVariable _jetpackCharge = null;
    [SerializeField]
    private FloatArray _chargeThresholds = null;
    [SerializeField]
    private Color[] _colorThresholds = null;
    private int _thresholdCount = 0;
    [SerializeField]
    private UIFadeAndMove _uiFx = null;

    private void Awake()
    {
      if(_selfRect == null)
      {
        _selfRect = transform as RectTransform;
      }
      _uiFx.Initialize();
      // The count is cached here, so later loops use the array length as it was at Awake. The
      // color array must hold at least this many entries.
      _thresholdCount = _chargeThresholds.Value.Length;
    }

    private void OnEnable()
    {
      _jetpackCharge.OnValueChanged += ChargeMeter_HandleChargeChanged;
      GameState.Instance.OnGameStopped += HideChargeMeterImmediately;
      GameState.Instance.OnJetpackStatus += JetpackStatus;
      // The meter starts hidden on every enable until a jetpack event or the start flag shows it.
      _uiFx.gameObject.SetActive(false);
      if(ShowAtGameStart)
      {
        ShowAtGameStart = false;
        ShowChargeMeter();
      }
    }

    private void OnDisable()
    {
      _jetpackCharge.OnValueChanged -= ChargeMeter_HandleChargeChanged;
      GameState.Instance.OnGameStopped -= HideChargeMeterImmediately;
      GameState.Instance.OnJetpackStatus -= JetpackStatus;
    }

    private void ChargeMeter_HandleChargeChanged(float value)
    {
      _juiceBar.fillAmount = value;

      // The first threshold above the value wins. With thresholds 0.3, 0.6 and 1.1, a charge of
      // 0.45 takes the second color. If the value reaches no threshold, the previous color stays.
      for (int i = 0; i < _thresholdCount; i++)
      {
        if (value < _chargeThresholds[i])
        {
          _juiceBar.color = _colorThresholds[i];
          return;
        }
      }
    }

    public void JetpackStatus(bool isPlayer, bool didPickup, bool hasPassive)
    {
      if(isPlayer)
      {
        if(didPickup | hasPassive)
        {
          ShowChargeMeter();
        }
        else if(!hasPassive)
        {
          HideChargeMeter();
        }
      }
    }

    private void ShowChargeMeter()
    {
      // Resets the tint to the last color, which needs at least one threshold.
      _juiceBar.color = _colorThresholds[_thresholdCount - 1];
      _uiFx.AnimateIn();
    }

    private void HideChargeMeter()
    {
      _uiFx.AnimateOut();
    }

    private void HideChargeMeterImmediately()
    {
      _uiFx.gameObject.SetActive(false);
    }


  }
}
