/*
 * Turns a Button into an on/off switch: each click proposes the flipped state to a
 * ToggleButtonGroup, which may veto it, and accepted changes are raised through onToggle. The
 * button stays registered with the group only while enabled.
 */
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PelvaNix.Utilities.UI
{
    [RequireComponent(typeof(Button))]
    public sealed class ToggleButton : MonoBehaviour
    {

        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool _isActive = false;
        public bool IsActive
        {
            get
            {
                // A hidden button reads as off even when its stored state is on.
                return _isActive && gameObject.activeInHierarchy;
            }
        }
        private Button _button = null;

        [SerializeField]
        private ToggleButtonGroup _group = null;

        public ToggleEvent onToggle = new ToggleEvent();

        private void Awake() => _button = GetComponent<Button>();

        private void OnEnable()
        {
            _group.RegisterButton(this);
            _button.onClick.AddListener(HandleClick);
        }

        private void OnDisable()
        {
            _group.UnregisterButton(this);
            _button.onClick.RemoveListener(HandleClick);
        }

        /// <summary>
        /// Sets the state without asking the group, and raises onToggle only when the value
        /// changes, so two calls with true raise one event.
        /// </summary>
        public void Initialize(bool active)
        {
            if (active == _isActive)
            {
                return;
            }
            _isActive = active;
            onToggle?.Invoke(_isActive);
        }

        private void HandleClick()
        {
            bool newState = !_isActive;
            if (_group.CheckShouldAllowToggle(newState))
            {
                _isActive = newState;
                onToggle.Invoke(_isActive);
            }
        }

    }
}
