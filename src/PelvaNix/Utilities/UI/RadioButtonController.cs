using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// Keeps at most one of its RadioButtons selected. The buttons are the serialized list, or
    /// else the RadioButtons below this object in hierarchy order; a button's index is its place
    /// in that list. Selecting deselects the previous choice and, unless done without the event,
    /// raises OnChoiceSelected with the index. Value is the selected index, or -1.
    /// </summary>
    public sealed class RadioButtonController : MonoBehaviour
    {
        public delegate void HandleChoiceSelected(int index);
        public event HandleChoiceSelected OnChoiceSelected;

        [SerializeField] private RadioButton[] _radioButtons = null;

        private int _value = -1;
        private bool _isInitialized;
        private bool _buttonsEnabled = true;

        public int Value => _value;

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Runs once (later calls do nothing): hands each button its index and initializes it.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            if (_radioButtons == null || _radioButtons.Length == 0)
                _radioButtons = GetComponentsInChildren<RadioButton>(true);

            for (int i = 0; i < _radioButtons.Length; i++)
            {
                _radioButtons[i].SetController(this, i);
                _radioButtons[i].Initialize();
            }
        }

        public void SetActiveButton(int index) => Select(index, true);

        public void SetActiveButtonWithoutEvent(int index) => Select(index, false);

        /// <summary>
        /// An index outside the buttons selects nothing, so the previous choice is only deselected.
        /// </summary>
        private void Select(int index, bool raiseEvent)
        {
            Initialize();

            if (_value >= 0 && _value != index)
                _radioButtons[_value].Deselect();

            bool isValid = index >= 0 && index < _radioButtons.Length;
            _value = isValid ? index : -1;
            if (!isValid)
                return;

            _radioButtons[index].Select();

            if (raiseEvent)
                OnChoiceSelected?.Invoke(index);
        }

        public void DeselectActiveButton()
        {
            Initialize();

            if (_value >= 0)
                _radioButtons[_value].Deselect();
            _value = -1;
        }

        public void DeselectAllButtons()
        {
            Initialize();

            foreach (RadioButton button in _radioButtons)
                button.Deselect();
            _value = -1;
        }

        /// <summary>
        /// While disabled, clicks on the buttons select nothing; calls from code still do.
        /// </summary>
        public void DisableRadioButtons()
        {
            Initialize();

            _buttonsEnabled = false;
            foreach (RadioButton button in _radioButtons)
                button.DisableRadioButton();
        }

        public void EnableRadioButtons()
        {
            Initialize();

            _buttonsEnabled = true;
            foreach (RadioButton button in _radioButtons)
                button.EnableRadioButton();
        }

        internal void HandleButtonClicked(RadioButton button)
        {
            if (_buttonsEnabled)
                SetActiveButton(button.Index);
        }
    }
}
