/*
 * Slider toggle that shows its on or off state by tweening the fill between the off and on
 * colours. It can also fade the outline out when on and back in when off, and punch the scale.
 * Awake builds both tweens after the base Awake, so the images and colours must be assigned in the
 * Inspector.
 */
namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using PelvaNix.Utilities.UI;
	using PelvaNix.Utilities.Tweening;
	using DG.Tweening;

	public class CapsuleSliderToggle : SliderToggle {
		[SerializeField] private float _colorTweenTransitionDuration = 0.2f;

		[SerializeField] private Image _fill;
		[SerializeField] private Image _outline;

		[SerializeField] private Color _onColor;
		[SerializeField] private Color _offColor;

		/// <summary>
		/// This flag gates the outline tween in both directions, not only when toggling on.
		/// </summary>
		[SerializeField] private bool _fadeOutOutlineToggleOn = true;
		[SerializeField] private bool _scaleToggleOn = true;
		[SerializeField] private bool _scaleToggleOff = false;

		private GraphicColorTween _outlineFadeTween;
		private GraphicColorTween _fillTintTween;

		protected override void Awake () {
			base.Awake();

			_fillTintTween = new GraphicColorTween(_fill, _offColor, _onColor, true);
			_outlineFadeTween = new GraphicColorTween(_outline, new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), true);
		}

		protected override void HandleToggleOn () {
			if ( _fadeOutOutlineToggleOn ) {
				_outlineFadeTween.ChangeValues(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), false);
				_outlineFadeTween.Replay(_colorTweenTransitionDuration);
			}

			_fillTintTween.ChangeValues(_offColor, _onColor, false);
			_fillTintTween.Replay(_colorTweenTransitionDuration);

			// Running transform tweens are completed even when no on-punch follows, so a leftover
			// off-punch ends at once.
			transform.DOKill(true);
			if ( _scaleToggleOn ) {
				transform.DOPunchScale(Vector3.one * 0.1f, _colorTweenTransitionDuration, 1, 0f);
			}
		}

		protected override void HandleToggleOff () {
			if ( _fadeOutOutlineToggleOn ) {
				_outlineFadeTween.ChangeValues(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), false);
				_outlineFadeTween.Replay(_colorTweenTransitionDuration);
			}

			_fillTintTween.ChangeValues(_onColor, _offColor, false);
			_fillTintTween.Replay(_colorTweenTransitionDuration);

			if ( _scaleToggleOff ) {
				transform.DOPunchScale(Vector3.one * 0.1f, _colorTweenTransitionDuration, 1, 0f);
			}
		}
	}
}
