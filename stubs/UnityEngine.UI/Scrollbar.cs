// Stand-in for Unity's UnityEngine.UI.Scrollbar: keeps its value (0 to 1) and raises
// onValueChanged when it changes; nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value
        {
            get => m_Value;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == m_Value)
                    return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(clamped);
            }
        }
    }
}
