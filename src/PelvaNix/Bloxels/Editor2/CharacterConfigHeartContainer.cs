/*
 * Shows a slider value as a row of heart images, swapping each image between a filled and an empty
 * sprite. It listens to the slider only while enabled. UpdateDisplay can also be called directly
 * to refresh the row.
 */
using UnityEngine;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities;
using System;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class CharacterConfigHeartContainer : MonoBehaviour
    {
        [SerializeField]
        private SliderSimple _slider;

        [SerializeField]
        private Sprite _filledSprite;
        
        [SerializeField]
        private Sprite _emptySprite;

        [SerializeField]
        private Image[] _images;

        /// <summary>
        /// Unity editor reset hook; fills _slider through GetComponentForced.
        /// </summary>
        void Reset()
        {
            this.GetComponentForced(ref _slider);
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler while the
        /// object is enabled.
        /// </summary>
        private void OnEnable()
        {
            _slider.OnValueChanged.AddListener(HeartSlider_HandleValueChanged);
        }

        private void OnDisable()
        {
            _slider.OnValueChanged.RemoveListener(HeartSlider_HandleValueChanged);
        }

        private void HeartSlider_HandleValueChanged(float value)
        {
            UpdateDisplay(value);
        }

        /// <summary>
        /// With a minimum of 1, a maximum of 7 and a value of 3, the array is sized to 7. Images
        /// 0–2 get the filled sprite and images 3–6 get the empty sprite. At the minimum value, one
        /// heart is still filled.
        /// </summary>
        public void UpdateDisplay(float sliderValue)
        {
            int currentLength = _images.Length;
            if (currentLength != (int)(_slider.MaxValue - _slider.MinValue + 1))
            {
                // Slots added by the resize are null, so the null checks below skip them.
                Array.Resize(ref _images, (int)(_slider.MaxValue - _slider.MinValue + 1));
            }

            int numFilled = (int)(sliderValue - _slider.MinValue + 1);

            for (int i = 0; i < numFilled; i++)
            {
                if (_images[i] != null)
                    _images[i].sprite = _filledSprite;
            }

            // The upper bound uses the length before resizing, so newly added null slots are not
            // visited.
            for (int i = numFilled; i < Mathf.Min(currentLength, _images.Length); i++)
            {
                if (_images[i] != null)
                    _images[i].sprite = _emptySprite;
            }
        }
    }
}
