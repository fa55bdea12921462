/*
 * Binds the serialized character, background and music buttons to a listener and refreshes their
 * preview images. Initialize builds a type-to-button lookup and attaches one click delegate per
 * button, which forwards that button's entry to the listener. The delegates are stored so
 * RemoveClickListeners can detach exactly those. The UpdateDisplay overloads and Uninitialize read
 * the lookup, so Initialize has to run first.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    [Serializable]
    public sealed class GameEditorGlobalSettings
    {
        [Serializable]
        public struct SettingsButton
        {
            public Type type;
            public Button button;
            public Image displayImage;
        }

        public enum Type
        {
            None,
            Character,
            Background,
            Music
        }

        private IGlobalSettingsButtonListener _controller;
        [SerializeField] private SettingsButton[] _buttons = default;

        private Dictionary<Type, SettingsButton> _buttonLookup;
        private UnityAction[] _clickActions;

        private void RemoveClickListeners()
        {
            // Null means nothing is attached, either before the first Initialize or after a
            // removal, so repeated calls do nothing.
            if (_clickActions == null)
                return;
            // Delegates are indexed in step with _buttons, which holds while that array is
            // unchanged since Initialize.
            for (int i = 0; i < _clickActions.Length; i++)
                _buttons[i].button.onClick.RemoveListener(_clickActions[i]);
            _clickActions = null;
        }

        public void Initialize(IGlobalSettingsButtonListener controller)
        {
            // Detaching first keeps a second Initialize from leaving each button with two
            // listeners.
            RemoveClickListeners();
            _controller = controller;

            // inject interactions
            _clickActions = new UnityAction[_buttons.Length];
            _buttonLookup = new Dictionary<Type, SettingsButton>(_buttons.Length);
            for (int i = 0; i < _buttons.Length; i++)
            {
                var button = _buttons[i];
                // Dictionary.Add throws if two entries share a type, so each Type may appear in
                // _buttons only once.
                _buttonLookup.Add(button.type, button);
                // button is declared inside the loop, so each lambda captures its own entry rather
                // than the last one.
                _clickActions[i] = () => _controller.NotifyGlobalSettingsButtonClicked(button);
                button.button.onClick.AddListener(_clickActions[i]);
            }
        }

        public void UpdateDisplay(Character character, Background background, Sprite musicChoiceSprite)
        {
            UpdateDisplay(character);
            UpdateDisplay(background);
            UpdateDisplay(musicChoiceSprite);
        }

        public void UpdateDisplay(Character character)
        {
            var display = _buttonLookup[Type.Character].displayImage;
            // The previous frame sprite is returned to the provider before a new one is spawned
            // for the same image.
            SpriteProvider.Instance.DespawnFrame(display);
            display.sprite = SpriteProvider.Instance.SpawnFrame(character, true);
        }

        public void UpdateDisplay(Background background)
        {
            var display = _buttonLookup[Type.Background].displayImage;
            SpriteProvider.Instance.DespawnBackground(display);
            display.sprite = SpriteProvider.Instance.SpawnBackgroundSprite(background);
        }

        public void UpdateDisplay(Sprite sprite)
        {
            var display = _buttonLookup[Type.Music].displayImage;
            display.sprite = sprite;
        }

        /// <summary>
        /// Releases the spawned sprites and removes the click listeners added in Initialize.
        /// </summary>
        public void Uninitialize()
        {
            RemoveClickListeners();
            _controller = null;
            var provider = SpriteProvider.Instance;
            provider.DespawnFrame(_buttonLookup[Type.Character].displayImage);
            provider.DespawnBackground(_buttonLookup[Type.Background].displayImage);
            _buttonLookup[Type.Music].displayImage.sprite = null;
        }
    }
}
