// Stand-in for TextMesh Pro's TMP_InputField and TMP_InputValidator: the text with its events
// (onValueChanged on change, onEndEdit/onSubmit when editing ends), focus by ActivateInputField,
// and typed characters passed through the validator and the character limit. No keyboard is read:
// the host or a test types through the text property or ProcessCharacter... via text.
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
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;

        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public TMP_InputValidator inputValidator { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public bool readOnly { get; set; }
        public int caretPosition { get; set; }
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
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (m_Text == value)
                return;
            m_Text = value;
            caretPosition = Mathf.Min(caretPosition, m_Text.Length);
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (sendCallback)
                onValueChanged.Invoke(m_Text);
        }

        /// <summary>Types one character at the caret, through the validator and the limit.</summary>
        public void ProcessCharacter(char ch)
        {
            if (readOnly || !IsInteractable())
                return;
            string value = m_Text;
            int pos = caretPosition;
            if (inputValidator != null)
            {
                if (inputValidator.Validate(ref value, ref pos, ch) == 0 && value == m_Text)
                    return;
            }
            else
            {
                if (characterLimit > 0 && value.Length >= characterLimit)
                    return;
                value = value.Insert(pos, ch.ToString());
                pos++;
            }
            SetText(value, true);
            caretPosition = Mathf.Min(pos, m_Text.Length);
        }

        public void ActivateInputField()
        {
            if (isFocused)
                return;
            isFocused = true;
            onSelect.Invoke(m_Text);
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        /// <summary>Ends editing with a submit, as the keyboard's return key does.</summary>
        public void Submit()
        {
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        public void MoveTextEnd(bool shift) => caretPosition = m_Text.Length;
        public void MoveTextStart(bool shift) => caretPosition = 0;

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
