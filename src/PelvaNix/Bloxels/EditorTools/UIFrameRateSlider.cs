/*
 * Wraps a whole-number slider from 1 to 30 that sets a decoration's frame rate. It shows the value
 * as text and raises OnChange when the slider moves.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels.EditorTools {
    public class UIFrameRateSlider : MonoBehaviour {
        [SerializeField]
        private Slider _slider;

        [SerializeField]
        private TextMeshProUGUI _fpsText;

        private float _minValue = 1f;
        private float _maxValue = 30f;

        public event HandleRateChange OnChange;
        public delegate void HandleRateChange(float _val);

        private void Awake() {
            _slider.wholeNumbers = true;
            _slider.minValue = this._minValue;
            _slider.maxValue = this._maxValue;
            // Set to 6 in Awake, before OnEnable adds the listener, so this starting value raises
            // no OnChange.
            _slider.value = 6f;
        }

        private void OnEnable() {
            _slider.onValueChanged.AddListener(HandleValueChange);
        }

        private void OnDisable() {
            _slider.onValueChanged.RemoveListener(HandleValueChange);
        }

        public void Initialize(Bloxels.DataStructures.Decoration decoration) {
            // While enabled, assigning a different value fires the listener and so raises
            // OnChange; assigning the value the slider already holds raises nothing.
            _slider.value = decoration.FPS;
            _fpsText.SetText(decoration.FPS.ToString());
        }

        private void HandleValueChange(float val) {
            float clamped = Mathf.Clamp(val, _minValue, _maxValue);

            // The value is cast to byte for display, so 6.0 shows as 6.
            _fpsText.SetText(((byte)clamped).ToString());
            OnChange?.Invoke(clamped);
        }
    }
}
