/*
 * Shows a column of colors as a point-filtered texture and turns grid clicks and drags into a
 * selected cell. A selection stores the cell's position, derives the master palette index from the
 * current column, raises OnColorSelected and moves a cursor. Pointer down and up forward the
 * position held at that moment. ChangeColorSet swaps in new colors, which must match the grid's
 * cell count, and reselects the same position so listeners get the new palette index.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(GridInputReceiver), typeof(RawImage))]
    public class ColumnColorPicker : MonoBehaviour, IColorPicker
    {
        /// <summary>
        /// Both pointer events are raised with PositionIndex, a picker position.
        /// </summary>
        public delegate void HandlePointerDownEvent(byte trueIndex);
        public delegate void HandlePointerUpEvent(byte cachedIndex);

        [SerializeField] private GridSize _gridSize = default;
        [SerializeField] private RectTransform _cursorRect = null;

        private RawImage _rawImage;
        private GridInputReceiver _input;
        private Texture2D _spectrum;
        private Color32[] _colors;
        private int _currentColumn;
        /// <summary>
        /// Computed as row × grid width + column and stored as a byte, so positions above 255 wrap.
        /// </summary>
        public byte PositionIndex { get; private set; } //idx relative to picker texture/buffer
        public byte PaletteIndex { get; private set; } //idx relative to game - color of picker in palette

        public event HandleColorSelected OnColorSelected;
        public event HandlePointerUpEvent OnPointerUp;
        public event HandlePointerDownEvent OnPointerDown;

        private void Awake()
        {
            _rawImage = GetComponent<RawImage>();
            _input = GetComponent<GridInputReceiver>();

            _input.SetGridSize(_gridSize.x, _gridSize.y, false, false);
            // ChangeColorSet may already have built the texture if it ran before Awake.
            if (_spectrum == null)
            {
                InitTexture();
            }
        }

        private void Start()
        {
            // Subscribed once for the component's lifetime rather than on each enable.
            _input.OnGridCellPointerDown += HandlePointerDown;
            _input.OnGridCellPointerUp += HandlePointerUp;
            _input.OnGridCellPointerClick += HandlePointer;
            _input.OnGridCellDrag += HandleDrag;
        }

        private void OnDestroy()
        {
            _input.OnGridCellPointerDown -= HandlePointerDown;
            _input.OnGridCellPointerUp -= HandlePointerUp;
            _input.OnGridCellPointerClick -= HandlePointer;
            _input.OnGridCellDrag -= HandleDrag;
        }

        private void InitTexture()
        {
            // One texel per grid cell with no mipmaps; point filtering and clamping keep cells as
            // hard-edged blocks.
            _spectrum = new Texture2D(_gridSize.x, _gridSize.y, TextureFormat.RGBA32, false);
            _spectrum.filterMode = FilterMode.Point;
            _spectrum.wrapMode = TextureWrapMode.Clamp;

            _rawImage.texture = _spectrum;
        }

        public void ChangeColorSet(Color32[] colors, int column)
        {
            // Calls arriving before Awake fetch the RawImage themselves.
            if (_spectrum == null)
            {
                _rawImage = GetComponent<RawImage>();
                InitTexture();
            }

            // A 1 by 8 grid, for example, takes exactly 8 colors.
            if (colors.Length != _spectrum.width * _spectrum.height)
            {
                throw new System.ArgumentException("Texture size does not match color array length that was passed in");
            }

            _spectrum.SetPixels32(colors);
            _spectrum.Apply();
            // The caller's array is kept by reference, and its length drives the cursor position.
            _colors = colors;
            _currentColumn = column;

            // Reselecting the same position recomputes the palette index for the new column and
            // notifies listeners.
            SelectColor(PositionIndex);
        }

        private void HandlePointerDown(int c, int r)
        {
            OnPointerDown?.Invoke(PositionIndex);
        }

        private void HandlePointerUp(int c, int r)
        {
            OnPointerUp?.Invoke(PositionIndex);
        }

        private void HandleDrag(int c, int r)
        {
            int index = (r * _gridSize.x) + c;
            // Drags within the same cell are ignored, so listeners hear only of real changes.
            if (index == PositionIndex)
            {
                return;
            }
            SelectColor((byte)index);
        }

        private void HandlePointer(int c, int r)
        {
            int index = (r * _gridSize.x) + c;
            if (index == PositionIndex)
            {
                return;
            }
            // On a grid one cell wide, a click in row 5 gives position 5.
            SelectColor((byte)index);
        }

        public void SelectColor(byte idx)
        {
            PositionIndex = idx;

            //need to invert the position because the buffer intensity order
            //is opposite of vertical position. Below is just a sort of
            //flip and then off by one correction
            int invertedPos = _colors.Length - (idx + 1);
            PaletteIndex = GetTrueIndex(PositionIndex);
            // The event fires before the cursor moves, so listeners see the new indexes while the
            // cursor still shows the old cell.
            OnColorSelected?.Invoke(this);
            _cursorRect.anchoredPosition = new Vector2(_cursorRect.anchoredPosition.x, invertedPos * _cursorRect.sizeDelta.y * -1f);
        }

        private byte GetTrueIndex(byte localIdx)
        {
            // Column 2 at position 3 gives 9 + 16 + 3 = 28.
            return (byte)(9 + (8 * _currentColumn) + localIdx);
        }
    }
}
