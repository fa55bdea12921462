/*
 * A tool button that tints its icon and label with the active color on press and raises OnSelect
 * with itself on click, taking input from the required UIInteractable. Only UIDeActivate, called
 * from outside, restores the inactive tint.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent( typeof( UIInteractable ) )]
    public class BackgroundTool : MonoBehaviour
    {
        [SerializeField] private Image _iconImage;
        [SerializeField] private Color32 _activeColor;
        [SerializeField] private Color32 _inActiveColor;

        [SerializeField] private TextMeshProUGUI _text;

        private UIInteractable _interactable;

        public AdjustmentTool.Type type;

        private bool _isActive;

        public bool IsActive => _isActive;

        public delegate void HandleSelect( BackgroundTool tool );
        public         event HandleSelect OnSelect;

        private void Awake()
        {
            _interactable = GetComponent<UIInteractable>();
        }

        private void OnEnable()
        {
            // Press and click are separate events, so if a press does not lead to OnClick, the
            // button stays tinted active and OnSelect is not raised.
            _interactable.OnClick += HandleToolClicked;
            _interactable.OnDown  += HandlePress;
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleToolClicked;
            _interactable.OnDown  -= HandlePress;
        }

        public void UIActivate()
        {
            _iconImage.color = _activeColor;
            _text.color = _activeColor;

            _isActive = true;
        }

        public void UIDeActivate()
        {
            _iconImage.color = _inActiveColor;
            _text.color = _inActiveColor;

            _isActive = false;
        }

        private void HandlePress()
        {
            UIActivate();
        }

        private void HandleToolClicked()
        {
            OnSelect?.Invoke(this);
        }
    }
}
