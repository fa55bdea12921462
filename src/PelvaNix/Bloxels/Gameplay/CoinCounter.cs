/*
 * Shows a coin tally as "collected/total", writing the same string into both the main text and its
 * outline copy.
 */
using UnityEngine;
using TMPro;

namespace PelvaNix.Bloxels.Gameplay
{
  public sealed class CoinCounter : MonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI _coinAmountText = null;
    [SerializeField]
    private TextMeshProUGUI _coinAmountOutlineText = null;

    public void SetCounter(int coins, int totalCoins)
    {
      string amountText = string.Format("{0}/{1}", coins, totalCoins);
      _coinAmountText.SetText(amountText);
      _coinAmountOutlineText.SetText(amountText);
    }
  }
}
