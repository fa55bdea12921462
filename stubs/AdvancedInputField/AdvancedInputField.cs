// Stand-in for the Advanced Input Field plug-in (namespace AdvancedInputFieldPlugin): a text field
// with its value-changed event, caret position and selection; no native keyboard is shown.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdvancedInputFieldPlugin
{
    public partial class AdvancedInputField : Selectable
    {
        [Serializable] public class OnValueChangedEvent : UnityEvent<string> { }

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private OnValueChangedEvent _onValueChanged = new OnValueChangedEvent();

        public OnValueChangedEvent OnValueChanged => _onValueChanged;

        public int CaretPosition { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (_text == value)
                    return;
                _text = value;
                CaretPosition = Mathf.Min(CaretPosition, _text.Length);
                _onValueChanged.Invoke(_text);
            }
        }

        public void SetCaretToTextEnd(bool invokeCaretPositionChangeEvent) => CaretPosition = _text.Length;
    }
}
