/*
 * Holds the eight step menus of the share flow and switches between them. Init must run first; it
 * hands every menu the same listener and metadata, along with that menu's own ShareFlowStep.
 * ActivateMenuForStep then deactivates whichever menu it last activated before activating the menu
 * for the requested step and remembering it.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class StepMenuController : UnityEngine.MonoBehaviour {
    public GameTitleMenu gameTitleMenu;
    public StartPointMenu startPointMenu;
    public EndFlagMenu endFlagMenu;
    public GameSettingsMenu settingsMenu;
    public SearchTagsMenu tagsMenu;
    public TestGameMenu testGameMenu;
    public ReadyToLaunchMenu readyToLaunchMenu;
    public LaunchedMenu launchedMenu;
    /// <summary>
    /// Null until the first ActivateMenuForStep call, which is why DeactivateActiveStepMenu checks
    /// it.
    /// </summary>
    private StepMenu _activeStepMenu;

    public void Init(IStepMenuListener controller, GameMetaData gameMetaData) {
      gameTitleMenu.Init(controller, ShareFlowStep.GameTitle, gameMetaData);
      startPointMenu.Init(controller, ShareFlowStep.StartPoint, gameMetaData);
      endFlagMenu.Init(controller, ShareFlowStep.Endflag, gameMetaData);
      settingsMenu.Init(controller, ShareFlowStep.Settings, gameMetaData);
      tagsMenu.Init(controller, ShareFlowStep.Tags, gameMetaData);
      testGameMenu.Init(controller, ShareFlowStep.Test, gameMetaData);
      readyToLaunchMenu.Init(controller, ShareFlowStep.ReadyToLaunch, gameMetaData);
      launchedMenu.Init(controller, ShareFlowStep.Launched, gameMetaData);
    }

    private void DeactivateActiveStepMenu() {
      if (_activeStepMenu != null) {
        _activeStepMenu.Deactivate();
      }
    }

    public void ActivateMenuForStep(ShareFlowStep step) {
      DeactivateActiveStepMenu();

      // Each case pairs one step with exactly one menu. An unmatched step activates nothing, but
      // the previous menu stays referenced and is deactivated again on the next call.
      switch (step) {
        case ShareFlowStep.GameTitle:
          gameTitleMenu.Activate();
          _activeStepMenu = gameTitleMenu;
          break;
        case ShareFlowStep.StartPoint:
          startPointMenu.Activate();
          _activeStepMenu = startPointMenu;
          break;
        case ShareFlowStep.Endflag:
          endFlagMenu.Activate();
          _activeStepMenu =  endFlagMenu;
          break;
        case ShareFlowStep.Settings:
          settingsMenu.Activate();
          _activeStepMenu = settingsMenu;
          break;
        case ShareFlowStep.Tags:
          tagsMenu.Activate();
          _activeStepMenu = tagsMenu;
          break;
        case ShareFlowStep.Test:
          testGameMenu.Activate();
          _activeStepMenu = testGameMenu;
          break;
        case ShareFlowStep.ReadyToLaunch:
          readyToLaunchMenu.Activate();
          _activeStepMenu = readyToLaunchMenu;
          break;
        case ShareFlowStep.Launched:
          launchedMenu.Activate();
          _activeStepMenu = launchedMenu;
          break;
        default:
          break;
      }
    }
  }

}
