/*
 * Shows the name of the current share-flow step on a tab, recolours the tab for the ready or
 * not-ready state and slides it away. The colours come from UIColorBank and the slide speed from
 * UIAnimationManager.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public sealed class StepTitleTab : MonoBehaviour
  {
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private Image _backgroundFill;
    private const string GameTitleTitle = "Game Title";
    private const string StartPointTitle = "Start Point";
    private const string EndflagTitle = "Endflags";
    private const string SettingsTitle = "Edit Settings";
    private const string TagsTitle = "Add Search Tags";
    private const string TestGameTitle = "Final Test";
    private const string ReadyTitle = "Ready For Launch!";
    private const string LaunchingTitle = "Launching!";
    /// <summary>
    /// Distance the tab slides left on Hide, in local units.
    /// </summary>
    private float _xPosHideAmount = 420f;

    public void ShowTitleForStep(ShareFlowStep step)
    {
      // Steps not listed here leave the label showing its previous text.
      switch (step)
      {
        case ShareFlowStep.GameTitle:
          _label.SetText(GameTitleTitle);
          break;
        case ShareFlowStep.StartPoint:
          _label.SetText(StartPointTitle);
          break;
        case ShareFlowStep.Endflag:
          _label.SetText(EndflagTitle);
          break;
        case ShareFlowStep.Settings:
          _label.SetText(SettingsTitle);
          break;
        case ShareFlowStep.Tags:
          _label.SetText(TagsTitle);
          break;
        case ShareFlowStep.Test:
          _label.SetText(TestGameTitle);
          break;
        case ShareFlowStep.ReadyToLaunch:
          _label.SetText(ReadyTitle);
          break;
        case ShareFlowStep.Launched:
          _label.SetText(LaunchingTitle);
          break;
      }
    }

    public void MarkAsReadyToShare()
    {
      _backgroundFill.color = UIColorBank.whiteLight;
      _label.color = UIColorBank.playShareGreenDark;
    }

    public void MarkAsNotReadyToShare()
    {
      _backgroundFill.color = UIColorBank.playShareRedMedium;
      _label.color = UIColorBank.whiteLight;
    }

    public DG.Tweening.Tweener Hide()
    {
      // The target is relative to the current local x, so from x = 0 the tab ends at -420, and a
      // second call made after the first finishes ends at -840; the returned Tweener lets callers
      // chain it or wait on it.
      return transform.DOLocalMoveX(transform.localPosition.x - _xPosHideAmount, UIAnimationManager.speedMedium);
    }
  }
}
