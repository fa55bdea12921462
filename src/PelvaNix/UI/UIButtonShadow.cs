/*
 * Gives a button a pressed look by hiding its Shadow on pointer down and moving the rect
 * vertically by the shadow's offset, then undoing both on release.
 */
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Shadow))]
	public class UIButtonShadow : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private RectTransform _rect;
		
		[SerializeField]
		private Shadow _shadow;

		private void Reset()
		{
			this.GetComponentForced(ref _rect);	
			this.GetComponentForced(ref _shadow);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			_shadow.enabled = false;
			// With an effectDistance of (1, -1) the rect moves 1 unit down. Each down needs its
			// matching up, or the position stays shifted.
			_rect.anchoredPosition += new Vector2(0f, _shadow.effectDistance.y);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			_shadow.enabled = true;
			_rect.anchoredPosition -= new Vector2(0f, _shadow.effectDistance.y);
		}
	}
}
