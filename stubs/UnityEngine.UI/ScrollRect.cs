// Stand-in for Unity's UnityEngine.UI.ScrollRect: content, viewport and settings, drags move the
// content along the enabled axes, and the normalized positions are computed from the content and
// viewport rects as Unity does. No inertia or elastic movement runs.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        /// <summary>The content's rect min and size along an axis, in the viewport's space.</summary>
        private void ContentSpan(int axis, out float min, out float size)
        {
            Rect rect = m_Content.rect;
            Vector3 local = viewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0)));
            min = axis == 0 ? local.x : local.y;
            size = axis == 0 ? rect.width : rect.height;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null)
                return 0;
            Rect view = viewRect.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float viewSize = axis == 0 ? view.width : view.height;
            ContentSpan(axis, out float contentMin, out float contentSize);
            if (contentSize <= viewSize)
                return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
                return;
            Rect view = viewRect.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin;
            float viewSize = axis == 0 ? view.width : view.height;
            ContentSpan(axis, out float contentMin, out float contentSize);
            float offset = viewMin - value * (contentSize - viewSize) - contentMin;
            if (Mathf.Abs(offset) <= 0.01f)
                return;
            Vector3 position = m_Content.localPosition;
            if (axis == 0)
                position.x += offset;
            else
                position.y += offset;
            m_Content.localPosition = position;
            velocity = Vector2.zero;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void StopMovement() => velocity = Vector2.zero;

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive())
                return;
            Vector2 delta = eventData.delta;
            m_Content.anchoredPosition += new Vector2(horizontal ? delta.x : 0, vertical ? delta.y : 0);
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }
    }
}
