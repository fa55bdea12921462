/*
 * One clickable step in the share flow's step list. A click passes its step to the listener given
 * in Init, and the Mark methods recolour the fill, outline, label and icon to show the step as
 * active, inactive, complete or ready to share.
 */
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  public sealed class StepItem : MonoBehaviour {
    private IStepItemListener _controller;

    [SerializeField]
    private TextMeshProUGUI _label;
    [SerializeField]
    private UIInteractable _interactable;
    [SerializeField]
    private Image _fill;
    [SerializeField]
    private Image _outline;
    [SerializeField]
    private Image _icon;
    private Sprite _initialSprite;
    [SerializeField]
    private Sprite _completeSprite;
    [HideInInspector]
    public ShareFlowStep shareFlowStep;
    [HideInInspector]
    public bool isComplete;

    public void Init(IStepItemListener controller, ShareFlowStep step) {
      _controller = controller;
      shareFlowStep = step;
      // Init must run before any Mark method, because they restore the icon to this sprite
      // captured from the icon's starting state.
      _initialSprite = _icon.sprite;
    }

    private void OnEnable() {
      _interactable.OnClick += HandleClick;
    }

    private void OnDisable() {
      _interactable.OnClick -= HandleClick;
    }

    private void HandleClick() {
      _controller.ShowUIForStep(shareFlowStep);
    }

    public void MarkAsActive() {
      _fill.color = UIColorBank.playShareRedDark;
      _outline.color = UIColorBank.whiteLight;
      _label.color = UIColorBank.whiteLight;
      _icon.color = UIColorBank.whiteLight;
      _icon.sprite = _initialSprite;
    }

    public void MarkAsInactive() {
      // A step marked complete falls back to the complete look instead of the plain inactive one.
      // isComplete is set by MarkAsComplete.
      if (!isComplete) {
        _fill.color = UIColorBank.playShareRedDark;
        _outline.color = Color.clear;
        _label.color = UIColorBank.playShareRedDark;
        _icon.color = UIColorBank.playShareRedMedium;
        _icon.sprite = _initialSprite;
      } else {
        MarkAsComplete();
      }
    }

    public void MarkAsComplete() {
      _fill.color = UIColorBank.whiteLight;
      _outline.color = Color.clear;
      _label.color = UIColorBank.whiteLight;
      _icon.color = UIColorBank.redDark;
      _icon.sprite = _initialSprite;
      isComplete = true;
    }

    public void MarkAsReadyToShare() {
      _fill.color = UIColorBank.whiteLight;
      _outline.color = Color.clear;
      _label.color = UIColorBank.whiteLight;
      _icon.color = UIColorBank.playShareGreenDark;
      // Swaps in the complete sprite but leaves isComplete unchanged.
      _icon.sprite = _completeSprite;
    }
  }
}
