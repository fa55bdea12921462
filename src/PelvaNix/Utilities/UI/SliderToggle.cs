using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// Base for a Toggle shown as a slider switch: subclasses show the on and off looks whenever
    /// the toggle's value changes.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public abstract class SliderToggle : MonoBehaviour
    {
        protected Toggle toggle;

        protected virtual void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        protected virtual void OnEnable()
        {
            toggle.onValueChanged.AddListener(HandleValueChanged);
        }

        protected virtual void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(HandleValueChanged);
        }

        private void HandleValueChanged(bool isOn)
        {
            if (isOn)
                HandleToggleOn();
            else
                HandleToggleOff();
        }

        protected abstract void HandleToggleOn();
        protected abstract void HandleToggleOff();
    }
}
