/*
 * Wraps a button and its label so callers can set the caption and subscribe to clicks directly.
 * OnClick forwards each add and remove to the button's onClick listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Onboarding
{
    public class GameDemoButton : MonoBehaviour
    {

        [SerializeField] Button _button;

        [SerializeField] TMP_Text _labelTextComponent;

        public event UnityAction OnClick
        {
            add
            {
                _button.onClick.AddListener(value);
            }

            remove
            {
                _button.onClick.RemoveListener(value);
            }
        }

        public string Text
        {
            get => _labelTextComponent.text;
            set => _labelTextComponent.SetText(value);
        }
    }
}
