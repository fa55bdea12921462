/*
 * Links the circular picker to the column picker: choosing a circle slot loads that column's eight
 * colors into the column picker, and choosing in the column raises its palette index again as
 * OnColorChange. SetPaletteFromColor drives both pickers from a master palette index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class ColumnPaletteController : MonoBehaviour
    {
        public delegate void HandleColor(int colorIndex);
        public event HandleColor OnColorChange;

        [SerializeField] private ColumnColorPicker _columnPicker = null;
        [SerializeField] private CircularColorPicker _circularPicker = null;

        private int _currentColumn;
        private int _currentIndex;
        /// <summary>
        /// One eight-entry buffer, refilled for each column and handed to the column picker.
        /// </summary>
        private Color32[] _colorBuffer = new Color32[8];

        private void OnEnable()
        {
            // Syncs the column with the circle's current slot on enable, but loads no colors until
            // a slot is chosen.
            _currentColumn = _circularPicker.PositionIndex;
            _circularPicker.OnColorSelected += HandleCirclePicker;
            _columnPicker.OnColorSelected += HandleColumnPicker;
        }

        private void OnDisable()
        {
            _circularPicker.OnColorSelected -= HandleCirclePicker;
            _columnPicker.OnColorSelected -= HandleColumnPicker;
        }

        private void HandleCirclePicker(IColorPicker picker)
        {
            _currentColumn = picker.PositionIndex;
            ColorUtilities.GetColumn(_currentColumn, _colorBuffer);
            _columnPicker.ChangeColorSet(_colorBuffer, _currentColumn);
        }

        private void HandleColumnPicker(IColorPicker picker)
        {
            _currentIndex = picker.PaletteIndex;
            OnColorChange?.Invoke(_currentIndex);
        }

        public void SetPaletteFromColor(byte colorIndex)
        {
            byte columnIndex;
            byte positionIndex;
            // The positionIndex output chooses the circle slice and the column set, and
            // columnIndex chooses the cell within that column.
            ColorUtilities.GetColorSetWithPosition(colorIndex, _colorBuffer, out columnIndex, out positionIndex);

            _circularPicker.SetSlice(positionIndex);
            _columnPicker.ChangeColorSet(_colorBuffer, positionIndex);
            _columnPicker.SelectColor(columnIndex);
        }
    }
}
