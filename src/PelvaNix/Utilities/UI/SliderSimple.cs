using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// A Slider with its range and value under the names the editors use. OnValueChanged is the
    /// slider's own event.
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public sealed class SliderSimple : MonoBehaviour
    {
        [SerializeField] private Slider _slider;

        private Slider Slider
        {
            get
            {
                if (_slider == null)
                    _slider = GetComponent<Slider>();
                return _slider;
            }
        }

        public Slider.SliderEvent OnValueChanged => Slider.onValueChanged;

        public float value
        {
            get => Slider.value;
            set => Slider.value = value;
        }

        public float MinValue
        {
            get => Slider.minValue;
            set => Slider.minValue = value;
        }

        public float MaxValue
        {
            get => Slider.maxValue;
            set => Slider.maxValue = value;
        }

        public float NormalizedValue => Slider.normalizedValue;

        /// <summary>
        /// Sets the range first, then the value; OnValueChanged is raised for the value only when
        /// notify is true.
        /// </summary>
        public void Initialize(float minValue, float maxValue, float startValue, bool wholeNumbers, bool notify)
        {
            Slider.wholeNumbers = wholeNumbers;
            Slider.minValue = minValue;
            Slider.maxValue = maxValue;

            if (notify)
                Slider.value = startValue;
            else
                Slider.SetValueWithoutNotify(startValue);
        }
    }
}
