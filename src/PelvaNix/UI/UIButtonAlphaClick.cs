/*
 * Fades an Image overlay in over 0.2 s while the pointer is down and out over 0.2 s on release,
 * starting from alpha 0 after Awake.
 */
using PelvaNix.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Image))]
	public class UIButtonAlphaClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private RectTransform _rect;
		
		[SerializeField]
		private Image _image;

		private void Awake()
		{
			_image.SetAlpha(0.0f);
		}

		/// <summary>
		/// Unity calls this in the editor when the component is added or reset, and it fills the
		/// serialized references from this object.
		/// </summary>
		private void Reset()
		{
			this.GetComponentForced(ref _rect);	
			this.GetComponentForced(ref _image);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			_image.DOFade(1f, 0.2f).SetEase(Ease.InOutQuad);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			_image.DOFade(0f, 0.2f).SetEase(Ease.InOutQuad);
		}
	}
}
