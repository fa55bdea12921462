/*
 * Keeps at most one ActivationButton in the group lit. A click deactivates every other button,
 * activates the clicked one, stores it as activeButton and then raises OnChoiceSelected.
 * Subscriptions follow OnEnable and OnDisable, so a disabled controller ignores clicks.
 */
using UnityEngine;

namespace PelvaNix.UI
{
    public class ActivationButtonController : MonoBehaviour
    {
        public delegate void HandleActiveButton(ActivationButton btn);
        public event HandleActiveButton OnChoiceSelected;

        public ActivationButton activeButton { get; private set; }

        [SerializeField] private ActivationButton[] _buttons;

        void OnEnable()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                _buttons[i].OnButtonClick += HandleButtonClick;
            }
        }

        void OnDisable()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                _buttons[i].OnButtonClick -= HandleButtonClick;
            }
        }

        /// <summary>
        /// Clicking the button that is already active activates it again, which replays its pulse
        /// and raises the event once more.
        /// </summary>
        private void HandleButtonClick(ActivationButton btn)
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                if (_buttons[i] != btn)
                {
                    _buttons[i].DeActivate();
                }
            }

            activeButton = btn;
            activeButton.Activate();

            OnChoiceSelected?.Invoke(activeButton);
        }
    }
}
