/*
 * Makes a group of BrushSize buttons act as one exclusive choice and reports the picked Brush to
 * an IBrushSizeListener. Initialize gives each option a back-reference and then shows the first
 * option as selected; later clicks arrive through OnClickedBrush.
 */
using PelvaNix.Utilities.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class BrushSizeSelector : MonoBehaviour
    {
        [SerializeField] private Image _brushSizeIndicator;
        [SerializeField] private BrushSize[] _brushSizeOptions;
        [SerializeField] private Sprite _upButtonTexture;
        [SerializeField] private Sprite _downButtonTexture;
        [SerializeField] private Color32 _upIconColor = Color.white;
        [SerializeField] private Color32 _downIconColor = Color.white;

        private IBrushSizeListener _controller;
        
        public void Initialize(IBrushSizeListener controller)
        { 
            _controller = controller;
            foreach (BrushSize s in _brushSizeOptions)
                s.Initialize(this);
            // The first option is only styled as selected here; the controller gets no SetBrush
            // call until a button is clicked.
            if (_brushSizeOptions != null && _brushSizeOptions.Length != 0)
                SelectBrush(_brushSizeOptions[0]);
        }
        public void OnClickedBrush(BrushSize brushOption)
        {
            _controller.SetBrush(brushOption.Brush);
            SelectBrush(brushOption);
        }

        private void SelectBrush(BrushSize brushOption)
        {
            _brushSizeIndicator.sprite = brushOption.BrushSizeSpriteIndicator;
            // Every option is restyled on each selection: the one matching brushOption gets the
            // down sprite and color, and all the others get the up ones.
            foreach(BrushSize s in  _brushSizeOptions)
            {
                if (s == brushOption)
                {
                    s.SetButton(true, _downButtonTexture, _downIconColor);
                } else
                    s.SetButton(false, _upButtonTexture, _upIconColor);
            }
        }
    }
}
