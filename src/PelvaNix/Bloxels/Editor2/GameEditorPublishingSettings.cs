/*
 * Edits a game's publishing settings (title, hero pose, cartridge art, label color and engine
 * flag) in a panel and returns them through a save callback. Show stores the incoming Data,
 * activates the panel, subscribes the controls and then loads the values into them. Each control
 * handler writes into the working copy, and the pose, art and label color handlers also update the
 * cartridge preview. Hide detaches the controls, deactivates the panel and passes the edited copy
 * to the save callback once.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class GameEditorPublishingSettings : MonoBehaviour
    {
        /// <summary>
        /// A plain value type: Show keeps its own copy, so edits do not reach the caller until Hide
        /// passes the copy to the save callback.
        /// </summary>
        public struct Data
        {
            public string title;
            public byte heroPose;
            public byte cartridgeType;
            public byte cartridgeLabelColor;
            /// <summary>
            /// Only 1 turns the engine toggle on and any other value shows it off; the toggle
            /// writes back 0 or 1.
            /// </summary>
            public byte engineType;

            public Data(string title, byte heroPose, byte cartridgeType, byte cartridgeLabelColor, byte engineType = 0)
            {
                this.title = title;
                this.heroPose = heroPose;
                this.cartridgeType = cartridgeType;
                this.cartridgeLabelColor = cartridgeLabelColor;
                this.engineType = engineType;
            }
        }

        [SerializeField] private SliderSimple _sliderHeroPose = default;
        [SerializeField] private SliderSimple _sliderCartridgeType = default;
        [SerializeField] private PaletteColorPicker _colorPickerLabel = default;
        [SerializeField] private Button _buttonHide = default;
        [SerializeField] private InputField _inputFieldTitleText = default;
        [SerializeField] private UIGameCart _cartridge = default;
        [SerializeField] private Toggle _engineToggle = default;
        [SerializeField] private Button _shareButton = default;
        private Data _currentData;
        private Character _heroCharacter;
        private Action<Data> _saveCallback;
        private Action _shareAction;

        /// <summary>
        /// While true, Show hides the share button, and SubscribeUI and UnsubscribeUI both skip its
        /// click listener, which keeps those two calls paired.
        /// </summary>
        private bool _hideShareButton = true;

        public void Show(Data data, Character heroCharacter, Action<Data> saveCallback, Action shareAction)
        {
            _currentData = data;
            _heroCharacter = heroCharacter;
            _saveCallback = saveCallback;
            _shareAction = shareAction;

            gameObject.SetActive(true);

            if (_hideShareButton)
            {
                _shareButton.gameObject.SetActive(false);
            }

            // Listeners are attached before Initialize, so assigning values to the controls there
            // may already run the handlers, which write the same values back and refresh the
            // preview.
            SubscribeUI();
            Initialize();
        }

        private void Initialize()
        {
            // Slider ranges start at zero, so the top value is one less than the count; a hero
            // with 4 frames gives poses 0 to 3.
            _sliderHeroPose.MaxValue = _heroCharacter.GetFrameCount() - 1;
            _sliderCartridgeType.MaxValue = _cartridge.CartridgeOptionCount - 1;

            _inputFieldTitleText.text = _currentData.title;
            _sliderCartridgeType.value = _currentData.cartridgeType;
            _sliderHeroPose.value = _currentData.heroPose;
            _colorPickerLabel.SetPaletteChoice(_currentData.cartridgeLabelColor);
            _engineToggle.isOn = _currentData.engineType == 1;
        }

        private void Uninitialize()
        {
            _heroCharacter = null;
        }

        private void SubscribeUI()
        {
            _inputFieldTitleText.onEndEdit.AddListener(SetTitleText);
            _inputFieldTitleText.onValueChanged.AddListener(HandleTitleTextValueChanged);
            _sliderHeroPose.OnValueChanged.AddListener(SetHeroPose);
            _sliderCartridgeType.OnValueChanged.AddListener(SetCartridgeType);
            _colorPickerLabel.OnPaletteIndexChanged.AddListener(SetLabelColor);
            _engineToggle.onValueChanged.AddListener(SetEngine);
            _buttonHide.onClick.AddListener(Hide);

            if (!_hideShareButton)
            {
                _shareButton.onClick.AddListener(HandleShareButton);
            }
        }

        private void UnsubscribeUI()
        {
            _inputFieldTitleText.onEndEdit.RemoveListener(SetTitleText);
            _inputFieldTitleText.onValueChanged.RemoveListener(HandleTitleTextValueChanged);
            _sliderHeroPose.OnValueChanged.RemoveListener(SetHeroPose);
            _sliderCartridgeType.OnValueChanged.RemoveListener(SetCartridgeType);
            _colorPickerLabel.OnPaletteIndexChanged.RemoveListener(SetLabelColor);
            _engineToggle.onValueChanged.RemoveListener(SetEngine);
            _buttonHide.onClick.RemoveListener(Hide);
           
            if (!_hideShareButton)
            {
                _shareButton.onClick.RemoveListener(HandleShareButton);
            }
        }
        

        public void Hide()
        {
            // Listeners come off before the panel is hidden, and the callback is cleared after use
            // so a second Hide saves nothing more.
            UnsubscribeUI();
            gameObject.SetActive(false);
            _saveCallback?.Invoke(_currentData);
            _saveCallback = null;
            Uninitialize();
        }

        private void HandleShareButton()
        {
            _shareAction?.Invoke();
        }

        private void HandleTitleTextValueChanged(string value)
        {
            // Forces the layout around the title field to be recomputed immediately each time its
            // text changes.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_inputFieldTitleText.transform as RectTransform);
        }

        private void SetEngine(bool isOn)
        {
            _currentData.engineType = isOn ? (byte)1 : (byte)0;
        }

        private void SetTitleText(string value)
        {
            _currentData.title = value;
        }

        private void SetHeroPose(float value)
        {
            // set in current data
            byte pose = (byte)value;
            _currentData.heroPose = pose;
            _cartridge.SetHeroPose(_heroCharacter.GetPose(pose));
        }

        private void SetCartridgeType(float rawValue)
        {
            byte value = (byte)rawValue;
            _currentData.cartridgeType = value;
            _cartridge.SetCartridgeArtOption(value);
        }

        private void SetLabelColor(byte paletteColorIndex)
        {
            // set in current data
            _currentData.cartridgeLabelColor = paletteColorIndex;
            _cartridge.SetLabelColor(paletteColorIndex);
        }
    }
}
