/*
 * A toolbar strip that shows the game title and forwards taps on its button to the controller's
 * ToggleMenu. The tap handler is attached only while the strip is enabled; the controller calls
 * SetTitle on load and after each title edit.
 */
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public class GameSettingsToolbar : MonoBehaviour
    {
        [SerializeField]
        private GameSettingsController _controller = null;
        [SerializeField]
        private TextMeshProUGUI _titleTextField = null;
        [SerializeField]
        private UIInteractable _button;

        private void OnEnable()
        {
            _button.OnClick += HandleButtonClick;
        }

        private void OnDisable()
        {
            _button.OnClick -= HandleButtonClick;
        }

        private void HandleButtonClick()
        {
            _controller.ToggleMenu();
        }

        public void SetTitle(string title)
        {
            _titleTextField.SetText(title);
        }
    }
}
