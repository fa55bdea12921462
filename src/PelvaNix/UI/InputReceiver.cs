/*
 * Turns EventSystem pointer callbacks on a UI element into C# events, and adds a long press and a
 * click that is withheld once a drag or long press has happened during the same press. Pointer
 * down resets the press state, records the time and event data, starts the sibling LongPressTimer
 * and enables the HoldDetector. Pointer up stops both. When its interval elapses, the timer calls
 * back into LongPress. Drag callbacks are also passed to an enclosing enabled ScrollRect unless
 * blocked, so the element stays scrollable inside lists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(LongPressTimer))]
	[RequireComponent(typeof(HoldDetector))]
	public class InputReceiver : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		//=====================================================================
		//  Events
		//=====================================================================
		public delegate void HandleBeginDrag(PointerEventData eventData);
		public event HandleBeginDrag OnBeginDragEvent;

		public delegate void HandleDrag(PointerEventData eventData);
		public event HandleDrag OnDragEvent;

		public delegate void HandleEndDrag(PointerEventData eventData);
		public event HandleEndDrag OnEndDragEvent;

		public delegate void HandlePointerDown(PointerEventData eventData);
		public event HandlePointerDown OnPointerDownEvent;

		public delegate void HandlePointerUp(PointerEventData eventData);
		public event HandlePointerUp OnPointerUpEvent;

		public delegate void HandleLongPress(PointerEventData eventData);
		public event HandleLongPress OnLongPressEvent;

		public delegate void HandleClick(PointerEventData eventData);
		public event HandleClick OnClickEvent;

		public delegate void HandleHold(PointerEventData eventData);
		public event HandleHold OnHoldEvent;
		/// <summary>
		/// Time.time recorded at the most recent pointer down.
		/// </summary>
		public float TimeOfLastPress
		{
			get { return _timeOfLastPress; }
		}

		public delegate void HandleEnter(PointerEventData eventData);
		public event HandleEnter OnPointerEnterEvent;

		public delegate void HandleExit(PointerEventData eventData);
		public event HandleExit OnPointerExitEvent;

		//=====================================================================
		//  Fields
		//=====================================================================
		[HideInInspector]
		public RectTransform selfRect;
		private LongPressTimer _longPressTimer;
		private HoldDetector _holdDetector;

		private float _timeOfLastPress;
		/// <summary>
		/// Set by a drag start or by a delivered long press, and OnPointerClick raises nothing
		/// while it is true. Only the next pointer down clears it.
		/// </summary>
		private bool _clickCanceled;
		/// <summary>
		/// Stays true from drag start until the next pointer down, so a repeated begin-drag within
		/// one press is ignored.
		/// </summary>
		private bool _isDragging;
		
		/// <summary>
		/// Event data from the last pointer down. LongPress reuses it because the timer has no
		/// event of its own, and CurrentEventCamera reads its press camera.
		/// </summary>
		private PointerEventData _pressEventData;
		protected Camera CurrentEventCamera
			=> _pressEventData?.pressEventCamera;

		private Canvas _parentCanvas;
		public Canvas ParentCanvas
		{
			// Lazily fills both cached canvases in one lookup: the nearest Canvas ancestor becomes
			// the parent and the outermost becomes the root. The lookup throws if there is no
			// Canvas ancestor.
			get
			{
				if (_parentCanvas == null)
				{
					(transform as RectTransform).GetParentCanvases(out _parentCanvas, out _rootCanvas);
				}
				
				return _parentCanvas;
			}

			protected set { _parentCanvas = value; }
		}
		
		private Canvas _rootCanvas;
		public Canvas RootCanvas
		{
			get
			{
				if (_rootCanvas == null)
				{
					(transform as RectTransform).GetParentCanvases(out _parentCanvas, out _rootCanvas);
				}
				
				return _rootCanvas;
			}

			protected set { _rootCanvas = value; }
		}
		// ScrollRect which houses this input is uses for forwarding events.
		protected ScrollRect scrollParent;

		// When this is true, drag events are not forwarded to the parent ScrollRect.
		public bool blockScrollRectInput;
		protected bool ShouldForwardToScroller
		{
			get { return !blockScrollRectInput && scrollParent != null && scrollParent.enabled; }
		}

		/// <summary>
		/// Caches the required sibling components, plus the canvases and ScrollRect from the
		/// ancestors. A RectTransform outside any canvas makes the lookup throw here.
		/// </summary>
		protected virtual void Awake()
		{
			selfRect = transform as RectTransform;
			_longPressTimer = GetComponent<LongPressTimer>();
			_holdDetector = GetComponent<HoldDetector>();
			selfRect.GetParentCanvases(out _parentCanvas, out _rootCanvas);
			scrollParent = selfRect.GetComponentInParent<ScrollRect>();
		}

		/// <summary>
		/// Re-resolves the canvases and the ScrollRect after reparenting, so forwarding follows the
		/// new ancestors.
		/// </summary>
		private void OnTransformParentChanged()
		{
			selfRect.GetParentCanvases(out _parentCanvas, out _rootCanvas);
			scrollParent = selfRect.GetComponentInParent<ScrollRect>();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (_isDragging) return;
			
			_isDragging = true;
			// A drag stops the press from counting as a click, and stopping the timer keeps a long
			// press from firing mid-drag.
			_clickCanceled = true;
			_longPressTimer.StopCheckingForLongPress();
			OnBeginDragEvent?.Invoke(eventData);

			if (ShouldForwardToScroller)
			{
				ExecuteEvents.beginDragHandler(scrollParent, eventData);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			OnDragEvent?.Invoke(eventData);

			if (ShouldForwardToScroller)
			{
				ExecuteEvents.dragHandler(scrollParent, eventData);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			OnEndDragEvent?.Invoke(eventData);

			if (ShouldForwardToScroller)
			{
				ExecuteEvents.endDragHandler(scrollParent, eventData);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			ResetForNewPress(eventData);
			OnPointerDownEvent?.Invoke(eventData);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// Release stops both press trackers even when no drag ended, and a long press that has
			// not yet fired is dropped.
			_longPressTimer.StopCheckingForLongPress();
			_holdDetector.enabled = false;
			OnPointerUpEvent?.Invoke(eventData);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_clickCanceled) return;
			OnClickEvent?.Invoke(eventData);
		}

		public void OnHold(PointerEventData eventData)
		{
			OnHoldEvent?.Invoke(eventData);
		}

		// Called by the LongPressTimer once the long-press interval has elapsed.
		public void LongPress()
		{
			// With no long-press listener the click is left uncanceled, so a slow press still
			// produces a click.
			if (OnLongPressEvent == null) return;
			
			_clickCanceled = true;
			OnLongPressEvent?.Invoke(_pressEventData);
		}

		private void ResetForNewPress(PointerEventData eventData)
		{
			_timeOfLastPress = Time.time;
			
			_isDragging = false;
			_clickCanceled = false;
			
			_pressEventData = eventData;
			
			// Restarts the long-press countdown from this press, replacing any earlier deadline.
			_longPressTimer.StartCheckingForLongPress();
			_holdDetector.enabled = true;
		}

		/// <summary>
		/// Drops every subscriber of all ten events, while press state and component links stay as
		/// they are.
		/// </summary>
		public void ClearAllListeners()
		{
			OnPointerDownEvent = null;
			OnPointerUpEvent = null;
			OnBeginDragEvent = null;
			OnDragEvent = null;
			OnEndDragEvent = null;
			OnLongPressEvent = null;
			OnHoldEvent = null;
			OnClickEvent = null;
			OnPointerEnterEvent = null;
			OnPointerExitEvent = null;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			OnPointerEnterEvent?.Invoke(eventData);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnPointerExitEvent?.Invoke(eventData);
		}
	}
}
