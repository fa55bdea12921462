/*
 * Radio button that shows selection by tweening its fill between two colours, fading an optional
 * outline child, and giving a short scale punch on select. Initialize must run before any select
 * or deselect, because it builds the tweens those handlers replay. While disabled, select and
 * deselect events are ignored.
 */
namespace PelvaNix.Bloxels {
	using UnityEngine;
	using UnityEngine.UI;
	using PelvaNix.Utilities.UI;
	using PelvaNix.Utilities.Tweening;
	using DG.Tweening;

	public sealed class CapsuleRadioButton : RadioButton {
		[SerializeField] private float _colorTweenTransitionDuration = 0.2f;
		[SerializeField] private bool _hasOutline = true;
		private Image _fill;
		private Image _outline;

		[SerializeField] private Color _selectedColor;
		[SerializeField] private Color _unselectedColor;

		private GraphicColorTween _outlineFadeTween;
		private GraphicColorTween _fillTintTween;

		private bool _isSelected;
		private bool _isDisabled;

		public override void Initialize () {
			_fill = GetComponent<Image>();
			_fillTintTween = new GraphicColorTween(_fill, _unselectedColor, _selectedColor, true);

			if ( _hasOutline ) {
				// The outline is the first child's Image, so with the outline enabled that child
				// must exist and carry an Image.
				_outline = transform.GetChild(0).GetComponent<Image>();
				_outlineFadeTween = new GraphicColorTween(_outline, new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), true);
			}
		}

		protected override void HandleSelect () {
			if ( !_isDisabled ) {
				_isSelected = true;

				if ( _hasOutline ) {
					_outlineFadeTween.ChangeValues(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 0f), false);
					_outlineFadeTween.Replay(_colorTweenTransitionDuration);
				}

				_fillTintTween.ChangeValues(_unselectedColor, _selectedColor, false);
				_fillTintTween.Replay(_colorTweenTransitionDuration);

				// Any tween still running on the transform is completed first, so a new punch
				// never overlaps an earlier one.
				transform.DOKill(true);
				transform.DOPunchScale(Vector3.one * 0.1f, _colorTweenTransitionDuration, 1, 0f);
			}
		}

		protected override void HandleDeselect () {
			if ( !_isDisabled ) {
				_isSelected = false;

				if ( _hasOutline ) {
					_outlineFadeTween.ChangeValues(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), false);
					_outlineFadeTween.Replay(_colorTweenTransitionDuration);
				}

				_fillTintTween.ChangeValues(_selectedColor, _unselectedColor, false);
				_fillTintTween.Replay(_colorTweenTransitionDuration);
			}
		}

		public override void EnableRadioButton () {
			_isDisabled = false;

			if ( _isSelected ) {
				HandleSelect();
			}
		}

		public override void DisableRadioButton () {
			// Deselect is shown before the flag is set, because HandleDeselect does nothing once
			// disabled; it also clears _isSelected, so a later enable does not reselect.
			HandleDeselect(); _isDisabled = true;
		}
	}
}
