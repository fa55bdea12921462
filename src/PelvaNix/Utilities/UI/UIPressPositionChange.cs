/*
 * Shifts a RectTransform by a fixed anchored offset while it is pressed. It shifts back on release
 * or when the pointer leaves the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Utilities.UI
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class UIPressPositionChange : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField] private RectTransform _targetRect;
        [SerializeField] private Vector2 _anchoredPositionDelta;
        private bool _pressed;

        void Reset()
        {
            this.GetComponentForced(ref _targetRect);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_pressed)
                return;

            _pressed = true;
            // The _pressed flag ensures the delta is added only once and subtracted only
            // once.
            _targetRect.anchoredPosition += _anchoredPositionDelta;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ReturnToOriginalPosition();
        }

        /// <summary>
        /// Leaving also undoes the shift, so dragging off while held does not leave the rect
        /// displaced, and a later pointer up then does nothing.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            ReturnToOriginalPosition();
        }

        private void ReturnToOriginalPosition()
        {
            if (!_pressed)
                return;

            _pressed = false;
            _targetRect.anchoredPosition -= _anchoredPositionDelta;
        }
    }
}
