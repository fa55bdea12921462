/*
 * Shows and hides a UI element, either by scaling it between its Awake scale and zero or by fading
 * a CanvasGroup. The mode is chosen once in Awake by binding the _show and _hide delegates. Show
 * and Hide skip when the state already matches or the same direction is animating; otherwise they
 * flip isVisible at once and start a tween of _animationDuration. Passing 0 sets the end state
 * directly, which hideOnStart uses. HideImmediate stops the tweens and snaps to hidden without
 * using the delegates.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.UI
{
	public class UIVisibilityEffect : MonoBehaviour
	{
		public enum Type
		{
			Scale,
			Fade
		}
		
		[SerializeField]
		private Ease _ease = Ease.Linear;

		[SerializeField]
		private float _animationDuration = 0.3f;
		
		[SerializeField]
		private Type _type;
		
		private Tweener _showTween;
		private Tweener _hideTween;
		
		private RectTransform _rect;
		private Vector3 _baseScale;
		private CanvasGroup _canvasGroup;
		
		private Action<float> _show;
		private Action<float> _hide;

		[NonSerialized, HideInInspector]
		public bool isVisible = true;

		public bool hideOnStart = false;

		private void Awake()
		{
			_rect = transform as RectTransform;
			SetupForType();
		}

		private void SetupForType()
		{
			switch (_type)
			{
				// Any other value falls back to Scale.
				default:
				case Type.Scale:
					SetupScale();
					break;
				
				case Type.Fade:
					SetupFade();
					break;
			}

			if (hideOnStart)
			{
				HideForAwake();
			}
		}

		private void SetupFade()
		{
			if (_canvasGroup == null)
			{
				_canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			_show = FadeIn;
			_hide = FadeOut;
		}

		private void SetupScale()
		{
			// ScaleIn returns to the scale captured here at Awake.
			_baseScale = _rect.localScale;
			_show = ScaleIn;
			_hide = ScaleOut;
		}
		
		private void ScaleIn(float duration)
		{
			KillTweens();

			if (duration == 0f)
			{
				_rect.localScale = _baseScale;	
				return;
			}
			
			_showTween = _rect.DOScale(_baseScale, duration)
				.SetEase(_ease);
		}

		private void ScaleOut(float duration)
		{
			KillTweens();
			
			if (duration == 0f)
			{
				_rect.localScale = Vector3.zero;
				return;
			}
			
			_hideTween = _rect.DOScale(0f, duration)
				.SetEase(_ease);
		}

		private void FadeIn(float duration)
		{
			KillTweens();
			
			if (duration == 0f)
			{
				_canvasGroup.blocksRaycasts = true;
				_canvasGroup.alpha = 1f;
				return;
			}
			
			// Raycasts stay blocked-off until the fade-in completes, and on fade out they stay
			// blocked until the fade finishes.
			_showTween = _canvasGroup.DOFade(1f, duration)
				.SetEase(_ease)
				.OnComplete(() => _canvasGroup.blocksRaycasts = true);
		}

		private void FadeOut(float duration)
		{
			KillTweens();
			
			if (duration == 0f)
			{
				_canvasGroup.blocksRaycasts = false;
				_canvasGroup.alpha = 0f;
				return;
			}
			
			_hideTween = _canvasGroup.DOFade(0f, duration)
				.SetEase(_ease)
				.OnComplete(() => _canvasGroup.blocksRaycasts = false);
		}
		
		private void KillTweens()
		{
			// Kills without completing, so the next tween starts from the current partial value.
			// For example, hiding at scale 0.5 mid-show tweens from 0.5 to 0 over the full
			// duration.
			if (_hideTween != null)
			{
				_hideTween.Kill();
			}
			
			if (_showTween != null)
			{
				_showTween.Kill();
			}
		}
		
		public void Show()
		{
			if (isVisible
				|| (_showTween != null && _showTween.IsPlaying()))
			{
				return;
			}
			
			_show?.Invoke(_animationDuration);
			isVisible = true;
		}

		public void Hide()
		{
			if (!isVisible
				|| (_hideTween != null && _hideTween.IsPlaying()))
			{
				return;
			}
			
			_hide?.Invoke(_animationDuration);
			isVisible = false;
		}

		private void HideForAwake()
		{
			if (!isVisible
			    || (_hideTween != null && _hideTween.IsPlaying()))
			{
				return;
			}
			
			_hide?.Invoke(0f);
			isVisible = false;
		}
		
		public void HideImmediate()
		{
			KillTweens();
			isVisible = false;
			
			if (_type == Type.Fade)
			{
				// Finds or adds the CanvasGroup itself, so the fade branch does not depend on
				// SetupFade having run.
				if (_canvasGroup == null)
				{
					if ((_canvasGroup = gameObject.GetComponent<CanvasGroup>()) == null)
					{
						_canvasGroup = gameObject.AddComponent<CanvasGroup>();
					}
				}
				
				_canvasGroup.alpha = 0f;
				_canvasGroup.blocksRaycasts = false;
			}
			else
			{
				_rect.localScale = Vector3.zero;
			}
		}
	}
}
