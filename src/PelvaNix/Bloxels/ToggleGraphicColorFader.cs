/*
 * Tweens a graphic between an inactive and an active colour in response to a ToggleButton's
 * onToggle event. On enable it snaps the colour straight to the toggle's current state, so a
 * change made while disabled shows without animation. On disable it stops any running tween and
 * unsubscribes.
 */
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
  public sealed class ToggleGraphicColorFader : MonoBehaviour
  {
    [SerializeField] private ToggleButton _toggle;
    [SerializeField] private Graphic _targetGraohic;

    [SerializeField] private Color _activeColor;
    [SerializeField] private Color _inactiveColor;

    [SerializeField] private float _transitionDuration;

    private BetterGraphicColorTween _colorTween;

    private void Awake()
    {
      _colorTween = new BetterGraphicColorTween(_targetGraohic, _inactiveColor, _activeColor);
    }

    private void OnEnable()
    {
      _toggle.onToggle.AddListener(Fade);

      _targetGraohic.color = (_toggle.IsActive) ? _activeColor : _inactiveColor;
    }

    private void OnDisable()
    {
      _colorTween.Stop();
      _toggle.onToggle.RemoveListener(Fade);
    }

    /// <summary>
    /// Activating goes from inactive to active colour, deactivating the reverse, each over
    /// _transitionDuration.
    /// </summary>
    private void Fade(bool activating)
    {
      Color start = _activeColor;
      Color end = _inactiveColor;

      if (activating)
      {
        start = _inactiveColor;
        end = _activeColor;
      }

      _colorTween.ChangeValues(start, end);
      _colorTween.Replay(_transitionDuration);
    }
  }
}
