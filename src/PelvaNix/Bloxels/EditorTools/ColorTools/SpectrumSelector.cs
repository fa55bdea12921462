/*
 * Shows a set of spectrum choices as a one-byte-per-cell texture drawn through a replacement
 * material, and turns pointer input on its grid into picks for a color tool listener. Initialize
 * sets the grid size on the input receiver and builds the texture, so it must run before
 * ChangeSpectrumSet or SetIndicator. Pressing doubles the rect's scale and reports the start of an
 * adjustment. Clicks and drags report the touched row as the choice, the end of a drag reports the
 * final row, and releasing restores the scale. Only the y cell index is used; x is ignored.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools.ColorTools {
    
    public class SpectrumSelector : MonoBehaviour {

        [SerializeField] 
        private GridInputReceiver _inputReceiver;
        
        [SerializeField]
        private RawImage _renderer;

        [SerializeField] 
        private Material _colorReplacementMaterial;
        
        [SerializeField] 
        private RectTransform _indicator;
        
        [SerializeField] 
        private RectTransform _rect;

        private Vector3 _magnifyScale = new Vector3(2f, 2f, 2f);

        private GridSize _gridSize;
        private Texture2D _spectrumTexture;
        private int _currentColumn;
        
        private IColorToolListener _controller;


        private void OnEnable() {
            _inputReceiver.OnGridCellPointerDown += HandlePointerDown;
            _inputReceiver.OnGridCellPointerUp += HandlePointerUp;
            _inputReceiver.OnGridCellEndDrag += HandleDragEnd;
            _inputReceiver.OnGridCellPointerClick += HandlePointerClick;
            _inputReceiver.OnGridCellDrag += HandleDrag;
        }

        private void OnDisable() {
            _inputReceiver.OnGridCellPointerDown -= HandlePointerDown;
            _inputReceiver.OnGridCellPointerUp -= HandlePointerUp;
            _inputReceiver.OnGridCellEndDrag -= HandleDragEnd;
            _inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
            _inputReceiver.OnGridCellDrag -= HandleDrag;
        }
        
        public void Initialize(IColorToolListener listener, GridSize size) {
            _controller = listener;
            _gridSize = size;
            _inputReceiver.SetGridSize(_gridSize.x, _gridSize.y);
            
            InitSpectrum();
        }

        private void InitSpectrum() {
            // Alpha8 holds one byte per pixel, so each cell takes exactly one byte of the spectrum
            // array. Point filtering keeps the cells hard-edged, and clamp mode stops the edges
            // from wrapping.
            _spectrumTexture = new Texture2D(_gridSize.x, _gridSize.y, TextureFormat.Alpha8, false) {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };

            _renderer.texture = _spectrumTexture;
            _renderer.material = _colorReplacementMaterial;
        }

        public void ChangeSpectrumSet(byte[] spectrum) {
            // The array must hold one byte per cell, width times height. A 1 by 8 grid, for
            // example, needs exactly 8 bytes; any other length throws before the texture is
            // touched.
            if (spectrum.Length != _spectrumTexture.width * _spectrumTexture.height) {
                throw new ArgumentException($"Invalid Palette size {spectrum.Length}, should be {_spectrumTexture.width * _spectrumTexture.height}");
            }

            // Apply uploads the loaded bytes to the GPU; without it the display keeps showing the
            // old contents.
            _spectrumTexture.LoadRawTextureData(spectrum);
            _spectrumTexture.Apply();
        }

        public void SetIndicator(byte positionInSet) {
            // Flips the index so that the offset counts down from the anchor. With a height of 8,
            // position 0 gives section 7 and an offset of -7 indicator heights, while position 7
            // gives section 0 and an offset of 0.
            int indicatorSection = (_gridSize.y - 1) - positionInSet;
            float yOffset = _indicator.sizeDelta.y * indicatorSection * -1;

            _indicator.anchoredPosition = new Vector2(_indicator.anchoredPosition.x, yOffset);
        }
        
        private void HandlePointerDown(int x, int y) {
            _rect.localScale = _magnifyScale;
            _controller.OnSpectrumAdjustStart();
        }

        private void HandlePointerUp(int x, int y) {
            _rect.localScale = Vector3.one;
        }

        /// <summary>
        /// The cast to byte keeps only the low 8 bits of y, so only rows 0 to 255 are reported
        /// faithfully.
        /// </summary>
        private void HandleDragEnd(int x, int y) {
            _controller.OnSpectrumAdjustEnd((byte)y);
        }

        private void HandlePointerClick(int x, int y) {
            _controller.OnSpectrumChoiceSelected((byte)y);
        }
        
        private void HandleDrag(int x, int y) {
            _controller.OnSpectrumChoiceSelected((byte)y);
        }
    }
}
