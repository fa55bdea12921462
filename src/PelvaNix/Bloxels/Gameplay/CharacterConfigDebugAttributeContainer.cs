/*
 * Builds one labelled slider row for a debug panel. Create instantiates the row prefab under a
 * parent, and an Initialize overload then sets the label, the range, the start value and the
 * caller's callback. The generic overload shows each slider position as a value of enum T; the
 * other shows the number.
 */
using System;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Utilities.DotNetExtensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class CharacterConfigDebugAttributeContainer : MonoBehaviour
    {
        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private TMP_Text _type;
        [SerializeField]
        private TMP_Text _setting;

        public static CharacterConfigDebugAttributeContainer Create(GameObject prefab, Transform parent)
        {
            return Instantiate(prefab, parent).GetComponent<CharacterConfigDebugAttributeContainer>();
        }

        public void Initialize<T>(string type, int min, int max, int value, UnityAction<float> onValueChangedListener) where T : unmanaged, Enum
        {
            _type.SetText(type);
            // Listeners are cleared and the value is set before the new listener is added, so
            // setting the start value never calls the caller's callback, and a reused row drops
            // the callback from an earlier Initialize.
            _slider.onValueChanged.RemoveAllListeners();
            _slider.minValue = min;
            _slider.maxValue = max;
            _slider.value = value;
            
            _slider.onValueChanged.AddListener((val) =>
            {
                onValueChangedListener.Invoke(val);
                // The int cast truncates the float, so a position of 1.7 is read as enum value 1.
                var asEnum = EnumExtensions<T>.From((int)val);
                _setting.SetText(asEnum.ToString());
            });

            var asEnum = EnumExtensions<T>.From(value);
            _setting.SetText(asEnum.ToString());
        }
        
        public void Initialize(string type, int min, int max, int value, UnityAction<float> onValueChangedListener)
        {
            _type.SetText(type);
            
            // Default value
            _setting.SetText(value.ToString());
            
            _slider.onValueChanged.RemoveAllListeners();
            _slider.minValue = min;
            _slider.maxValue = max;
            _slider.value = value;
            
            // The label is updated only after the caller's callback has run.
            _slider.onValueChanged.AddListener((val) =>
            {
                onValueChangedListener.Invoke(val);
                _setting.SetText(val.ToString());
            });
        }
    }
}
