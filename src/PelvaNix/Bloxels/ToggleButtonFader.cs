/*
 * Fades a fill graphic's alpha in or out whenever the ToggleButton on the same object fires
 * onToggle. It listens only while enabled.
 */
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
  [RequireComponent(typeof(ToggleButton))]
  public sealed class ToggleButtonFader : MonoBehaviour
  {
    [SerializeField] private Graphic _fillGraphic;
    [SerializeField] private Graphic _backingGraphic;

    [SerializeField] private float _transitionDuration;

    private ToggleButton _toggle;
    private GraphicAlphaTween _fillFadeTween;

    private void Awake()
    {
      _toggle = GetComponent<ToggleButton>();

      // Built once; Fade overwrites the start and end values before every replay.
      _fillFadeTween = new GraphicAlphaTween(_fillGraphic, 0, 1, false);
    }

    private void OnEnable()
    {
      _toggle.onToggle.AddListener(Fade);
    }

    private void OnDisable()
    {
      _toggle.onToggle.RemoveListener(Fade);
    }

    private void Fade(bool fadingIn)
    {
      // True fades 0→1 and false fades 1→0, restarting the tween with the full duration each time.
      float start = 0;
      float end = 1;

      if (!fadingIn)
      {
        start = 1;
        end = 0;
      }

      _fillFadeTween.ChangeValues(start, end, false);
      _fillFadeTween.Replay(_transitionDuration);
    }
  }
}
