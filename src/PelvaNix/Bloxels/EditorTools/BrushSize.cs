/*
 * Drives one selectable brush-size button: it builds a Brush from the serialized size, forwards
 * clicks to its owning BrushSizeSelector, and lets that selector restyle it as pressed or raised.
 * Initialize must run before any click, because OnClicked calls the stored selector.
 */
using PelvaNix.Utilities.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class BrushSize : MonoBehaviour
    {
        [SerializeField] private Image _button;
        [SerializeField] private Image _icon;
        [SerializeField] private UIInteractable _interactable;
        [SerializeField] private int _brushSize;
        [SerializeField] private Sprite _brushSizeIndicator;

        public Sprite BrushSizeSpriteIndicator { get { return _brushSizeIndicator; } }
        public Brush Brush => _brush;

        private Brush _brush;
        private BrushSizeSelector _listener;

        public void Initialize(BrushSizeSelector listener)
        {
            _listener = listener;
            // The Brush is built once here, so a later change to _brushSize has no effect until
            // Initialize runs again.
            _brush = new Brush(_brushSize);
        }

        public void SetButton(bool adjustIconDown, Sprite buttonTexture, Color32 iconColor)
        {
            _button.sprite = buttonTexture;
            _icon.color = iconColor;
            // The pressed look shifts the icon 4 units down, and the raised look shifts it 4 units
            // up.
            if (adjustIconDown)
            { 
                _icon.rectTransform.anchoredPosition = new Vector2(0f, -4f); 
            } else
            {
                _icon.rectTransform.anchoredPosition = new Vector2(0f, 4f);
            }
        }

        void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable means a disabled button reports
            // no clicks, and the handler is never attached twice.
            _interactable.OnClick += OnClicked;
        }

        void OnDisable()
        {
            _interactable.OnClick -= OnClicked;
        }

        private void OnClicked()
        {
            _listener.OnClickedBrush(this);
        }
    }
}
