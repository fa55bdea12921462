/*
 * Guards a set of registered toggles so that, when the rule is on, the last active one cannot be
 * switched off. Turning a toggle on is always allowed. Turning one off is allowed only while more
 * than one toggle in the set is active, and a refusal raises OnToggleBlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Utilities.UI
{
    public sealed class ToggleButtonGroup : MonoBehaviour
    {
        [SerializeField] private bool _requireAtLeastOneActiveToggle = true;
        private HashSet<ToggleButton> _toggles = new HashSet<ToggleButton>();

        public UnityAction OnToggleBlocked;
        public void RegisterButton(ToggleButton toggle)
        {
            _toggles.Add(toggle);
        }

        public void UnregisterButton(ToggleButton toggle)
        {
            _toggles.Remove(toggle);
        }
        public bool CheckShouldAllowToggle(bool requestedStateIsActive)
        {
            if (requestedStateIsActive || !_requireAtLeastOneActiveToggle)
                return true;

            int activeToggles = 0;
            foreach (var toggle in _toggles)
            {
                if (toggle.IsActive)
                    ++activeToggles;
            }

            // With two active toggles the switch-off is allowed, leaving one. With one or none
            // active it is blocked.
            bool shouldAllowToggle = activeToggles > 1;

            if(!shouldAllowToggle)
                OnToggleBlocked?.Invoke();

            return shouldAllowToggle;
        }
    }
}
