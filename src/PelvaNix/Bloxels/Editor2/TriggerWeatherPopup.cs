/*
 * Edits a weather-effect trigger block through one radio group, where the selected button index is
 * the stored weather type. Show keeps the WeatherFxTriggerData, runs base.Show and only then
 * subscribes to the radio group. Hide hides the popup, saves through the inherited callback and
 * then unsubscribes.
 */
using System;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class TriggerWeatherPopup : ConfigPopupBase
    {
        [Header("Mode Toggle")]
        [Space]
        [SerializeField] private RadioButtonController _modeRadioButtonController;

        private WeatherFxTriggerData _triggerData;

        public override void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData,
                                  ITransitionListener transitionListener, Action saveCallback)
        {
            _triggerData = blockData.block.triggerData as WeatherFxTriggerData;
            base.Show(gameEditorState, blockData, transitionListener, saveCallback);
            _modeRadioButtonController.OnChoiceSelected += HandleWeatherSelection;
        }

        public override void Hide()
        {
            base.Hide();
            _saveCallback?.Invoke();
            _modeRadioButtonController.OnChoiceSelected -= HandleWeatherSelection;
        }

        protected override void InitializeFromCurrentBlockData()
        {
            byte weatherType = _triggerData.Params.weatherType;
            // The byte widens to a button index, so weatherType 2 selects the third button.
            _modeRadioButtonController.SetActiveButton(weatherType);
        }

        private void HandleWeatherSelection(int index)
        {
            // The reverse of the load mapping: the chosen button index is narrowed back to the
            // stored byte.
            _triggerData.Params.weatherType = (byte)index;
        }
    }
}
