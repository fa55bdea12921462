/*
 * A ScrollRect whose own drag scrolling is replaced by forwarding. Begin, drag and end drag events
 * go to the InputReceiver set through SetForwardEventsTo, and they are dropped when none is set.
 * Other ScrollRect input, such as the scroll wheel, keeps the base behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.UI
{
    public sealed class ScrollRectNoDrag : ScrollRect
    {
        private InputReceiver _forwardEventsTo;

        public void SetForwardEventsTo(InputReceiver forwardTo)
        {
            _forwardEventsTo = forwardTo;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            _forwardEventsTo?.OnBeginDrag(eventData);
        }
        public override void OnDrag(PointerEventData eventData)
        {
            _forwardEventsTo?.OnDrag(eventData);
        }
        public override void OnEndDrag(PointerEventData eventData)
        {
            _forwardEventsTo?.OnEndDrag(eventData);
        }
    }
}
