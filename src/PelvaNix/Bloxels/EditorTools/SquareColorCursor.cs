/*
 * Places a cell-sized cursor over a grid selection area. Setup records the area and cell counts,
 * sizes the cursor to one cell and selects cell (0, 0); SetSelection moves it to the center of a
 * given cell.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public class SquareColorCursor : MonoBehaviour
    {
        private RectTransform _transform;
        private float _selectionAreaWidth;
        private float _selectionAreaHeight;
        private int _numCellsWide;
        private int _numCellsHigh;

        /// <summary>
        /// Must run before SetSelection, which needs the transform and cell counts set here.
        /// </summary>
        public void Setup(Vector2 cellSize, float selectionAreaWidth, float selectionAreaHeight, int numCellsWide, int numCellsHigh)
        {
            _transform = transform as RectTransform;
            _transform.sizeDelta = cellSize;

            _selectionAreaWidth = selectionAreaWidth;
            _selectionAreaHeight = selectionAreaHeight;
            _numCellsWide = numCellsWide;
            _numCellsHigh = numCellsHigh;

            SetSelection(0, 0);
        }

        public void SetSelection(int x, int y)
        {
            // The offset is half a cell, moving the position from a cell's corner to its center.
            Vector2 offset = new Vector2(_selectionAreaWidth / _numCellsWide / 2, _selectionAreaHeight / _numCellsHigh / 2);
            // In an area 200 wide with 4 cells, x = 1 gives 50 + 25 = 75.
            _transform.localPosition = new Vector2(((float)x / _numCellsWide) * _selectionAreaWidth + offset.x, ((float)y / _numCellsHigh) * _selectionAreaHeight + offset.y);
        }
    }
}
