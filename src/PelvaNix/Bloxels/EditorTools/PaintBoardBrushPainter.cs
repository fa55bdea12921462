/*
 * Paints a board stored as a flat row-major byte array by stamping the current brush's offset
 * pattern, relative to the touched cell, with the active color index. Start and drag paint the
 * same way. The array is written in place, so the caller that passed it in sees every change.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Drawing;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class PaintBoardBrushPainter : IPaintBoardPainter
    {
        private int _width;
        private int _height;
        private Brush _currentBrush;
        private byte _activeColor;
        private byte[] _blockColors;

        public PaintBoardBrushPainter(int width, int height, byte[] blockColors, Brush activeBrush = null, byte activeColor = (byte)0)
        {
            _width = width;
            _height = height;
            _currentBrush = activeBrush ?? new Brush(0);
            _activeColor = activeColor;
            _blockColors = blockColors;
        }

        public void SetActiveBlockColor(byte b)
        {
            _activeColor = b;
        }

        public void SetBrush(Brush b)
        {
            _currentBrush = b;
        }

        public void SetStamp(Asset a)
        { UnityEngine.Debug.LogWarning("Brush Painter does not support stamps!"); }

        public void StartPaintAtLocation(int x, int y)
        {
            PaintAtLocation(x, y);
        }

        public void DragPaintAtLocation(int x, int y)
        {
            PaintAtLocation(x, y);
        }

        public void PaintAtLocation(int x, int y)
        {
            IntPoint2D offset;
            int len = _currentBrush.offsets.Length, offX, offY, pt;
            for (int i = 0; i < len; ++i)
            {
                offset = _currentBrush.offsets[i];
                offX = offset.x + x;
                offY = offset.y + y;
                // Offsets that land off the board are skipped instead of wrapping: with a brush
                // offset of (-1, 0) at x = 0, offX is -1 and that cell is dropped while the rest
                // of the brush still paints.
                if (offX >= 0 && offY >= 0 && offX < _width && offY < _height)
                {
                    // Row-major index: on a 16-wide board, cell (3, 2) is 2 * 16 + 3 = 35.
                    pt = offY * _width + offX;
                    _blockColors[pt] = _activeColor;
                }
            }
        }
    }
}
