/*
 * Flood-fills the connected area of same-colored cells under a touch with the active color,
 * working on the flat row-major byte array the caller owns. It copies the array into an [x, y]
 * buffer, runs a stack-based scanline fill that walks vertical spans and pushes seeds from the
 * left and right columns, and then writes the buffer back. Only the initial touch fills; drags do
 * nothing.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Drawing;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class PaintBoardBucketPainter : IPaintBoardPainter
    {
        private int _width;
        private int _height;
        private byte _activeColor;
        private byte[] _blockColors;
        /// <summary>
        /// The buffer is indexed [x, y], allocated once at the board size and reused by every fill.
        /// </summary>
        private byte[,] _colorBuffer;
        /// <summary>
        /// The seed stack is reused across fills; each fill ends only when the stack is empty
        /// again.
        /// </summary>
        private Stack<IntPoint2D> intPointStack = new Stack<IntPoint2D>(512);

        public PaintBoardBucketPainter(int width, int height, byte[] blockColors, byte activeColor = (byte)0)
        {
            _width = width;
            _height = height;
            _activeColor = activeColor;
            _blockColors = blockColors;
            _colorBuffer = new byte[_width, _height];
        }

        public void SetActiveBlockColor(byte b)
        {
            _activeColor = b;
        }

        public void SetBrush(Brush b)
        { UnityEngine.Debug.LogWarning("Bucket Painter does not support brushes!"); }

        public void SetStamp(Asset a)
        { UnityEngine.Debug.LogWarning("Bucket Painter does not support stamps!"); }

        /// <summary>
        /// Drag is ignored, so one touch gives exactly one fill.
        /// </summary>
        public void DragPaintAtLocation(int x, int y) { }

        public void StartPaintAtLocation(int x, int y)
        {
            PaintAtLocation(x, y);
        }

        public void PaintAtLocation(int x, int y)
        {
            // x and y are not range-checked here; they must already lie on the board, or the array
            // access throws.
            byte targetColor = _blockColors[y * _width + x];
            // The skip when the area already has the active color matters: otherwise filled cells
            // would still match targetColor and would be pushed forever.
            if (targetColor != _activeColor)
            {
                //read into temp array in map space
                int p = 0;
                for (int j = 0; j < _height; ++j)
                {
                    for (int i = 0; i < _width; ++i)
                    {
                        _colorBuffer[i, j] = _blockColors[p];
                        p++;
                    }
                }

                IntPoint2D startPoint = new IntPoint2D(x, y);
                intPointStack.Push(startPoint);

                while (intPointStack.Count != 0)
                {
                    IntPoint2D p0 = intPointStack.Pop();
                    int y0 = p0.y;
                    // Walk up to the top of the matching run in this column, then step back onto
                    // its first matching cell.
                    while (y0 >= 0 && _colorBuffer[p0.x, y0] == targetColor)
                    {
                        y0--;
                    }
                    y0++;
                    bool spanLeft = false;
                    bool spanRight = false;
                    while (y0 < _height && _colorBuffer[p0.x, y0] == targetColor)
                    {
                        _colorBuffer[p0.x, y0] = _activeColor;
                        // spanLeft and spanRight push one seed per contiguous run in the
                        // neighboring column, then reset when that column stops matching, so a
                        // later separate run gets its own seed.
                        if (!spanLeft && p0.x > 0 && _colorBuffer[p0.x - 1, y0] == targetColor)
                        {
                            intPointStack.Push(new IntPoint2D(p0.x - 1, y0));
                            spanLeft = true;
                        }
                        else if (spanLeft)
                        {
                            if (p0.x - 1 == 0 || _colorBuffer[p0.x - 1, y0] != targetColor)
                            {
                                spanLeft = false;
                            }
                        }
                        if (!spanRight && p0.x < _width - 1 && _colorBuffer[p0.x + 1, y0] == targetColor)
                        {
                            intPointStack.Push(new IntPoint2D(p0.x + 1, y0));
                            spanRight = true;
                        }
                        else if (spanRight && p0.x < _width - 1 && _colorBuffer[p0.x + 1, y0] != targetColor)
                        {
                            spanRight = false;
                        }
                        y0++;
                    }
                }

                // The copy back uses the same row-major order as the copy in, so p and k reach the
                // same cell for each (i, j).
                int k = 0;
                for (int j = 0; j < _height; ++j)
                {
                    for (int i = 0; i < _width; ++i)
                    {
                        byte nColor = _colorBuffer[i, j];
                        _blockColors[k] = nColor;
                        k++;
                    }
                }
            }
        }
    } 
}
