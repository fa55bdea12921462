// Stand-in for TextMesh Pro's TMP_InputField and TMP_InputValidator: the text with its events
// (onValueChanged on a change, onEndEdit when editing ends), focus by selection or
// ActivateInputField, and the caret. No keyboard is read: the host or a test sets the text and
// raises onSubmit as the return key would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public partial class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        private int _caretPosition;

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected virtual void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value)
                return;
            m_Text = value;
            _caretPosition = Mathf.Min(_caretPosition, m_Text.Length);
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (sendCallback)
                onValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) => _caretPosition = m_Text.Length;

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
