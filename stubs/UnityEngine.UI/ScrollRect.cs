// Stand-in for Unity's UnityEngine.UI.ScrollRect: content and viewport, drags move the content
// along the axes set in the Inspector, and the vertical normalized position is computed from the
// content and viewport rects as Unity does. No inertia or elastic movement runs.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [SerializeField] private Scrollbar m_VerticalScrollbar;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>0 with the content's bottom at the view's bottom, 1 with its top at the view's top.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (m_Content == null)
                    return 0;
                Rect view = ViewRect.rect;
                ContentSpan(out float contentMin, out float contentSize);
                if (contentSize <= view.height)
                    return view.yMin > contentMin ? 1 : 0;
                return (view.yMin - contentMin) / (contentSize - view.height);
            }
            set
            {
                if (m_Content == null)
                    return;
                Rect view = ViewRect.rect;
                ContentSpan(out float contentMin, out float contentSize);
                float offset = view.yMin - value * (contentSize - view.height) - contentMin;
                if (Mathf.Abs(offset) <= 0.01f)
                    return;
                m_Content.anchoredPosition += new Vector2(0f, offset);
                // Unity raises onValueChanged later, from LateUpdate, with the full normalized
                // position. Here it fires at once with x always 0, and the vertical scrollbar is
                // not updated.
                m_OnValueChanged.Invoke(new Vector2(0f, verticalNormalizedPosition));
            }
        }

        /// <summary>The content's bottom and height in the view's space.</summary>
        private void ContentSpan(out float min, out float size)
        {
            Rect rect = m_Content.rect;
            min = ViewRect.InverseTransformPoint(m_Content.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0))).y;
            size = rect.height;
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        /// <summary>
        /// This adds the raw pointer delta for any button. Unity drags only with the left button
        /// and converts the pointer into the view's local space.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || !IsActive())
                return;
            Vector2 delta = eventData.delta;
            m_Content.anchoredPosition += new Vector2(m_Horizontal ? delta.x : 0, m_Vertical ? delta.y : 0);
            m_OnValueChanged.Invoke(new Vector2(0f, verticalNormalizedPosition));
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
