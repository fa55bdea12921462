/*
 * Paints an asset's frame into a caller-owned, row-major block-color array of width × height, with
 * the frame centered on the touched cell and clipped to the board. A frame byte of 0 counts as
 * transparent. For a Decoration the asset itself is used, and for a Character its first non-empty
 * state. Animated decorations play while dragging. StartPaintAtLocation records the start time, so
 * the first paint draws frame 0, and later paints move on one frame each 1/FPS seconds, looping.
 * Brushes and the active block color are ignored.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Drawing;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class PaintBoardStampPainter : IPaintBoardPainter {
        private int _width;
        private int _height;
        private Asset _currentStamp= null;
        private Decoration _decoration = null;
        /// <summary>
        /// Written in place, so the board owner sees changes at once; the cell (x, y) is at index y
        /// * _width + x.
        /// </summary>
        private byte[] _blockColors;

        private float _startPaintTime = 0f;
        private float _frameDuration = 0f;
        private float _nextStampTime = 0f;
        private int _currentFrame = 0;

        public PaintBoardStampPainter(int width, int height, byte[] blockColors, Asset activeStamp = null) {
            _width = width;
            _height = height;
            _blockColors = blockColors;
            SetStamp(activeStamp);
        }

        /// <summary>
        /// No-op: the stamp's own frame colors are painted.
        /// </summary>
        public void SetActiveBlockColor(byte b) { }

        public void SetBrush(Brush b) {
            Debug.LogWarning("Stamp Painter does not support stamps!");
        }

        /// <summary>
        /// A null asset or any other type reaches the default case, which leaves _decoration as it
        /// was.
        /// </summary>
        public void SetStamp(Asset a) {
            _currentStamp = a;
            switch (_currentStamp) {
                case Decoration d:
                    _decoration = d;
                    break;
                case Character c:
                    c.GetFirstNonemptyState(out _decoration, out _);
                    break;
                default:
                    return;
            }
        }

        public void StartPaintAtLocation(int x, int y) {
            _startPaintTime = Time.time;
            PaintAtLocation(x, y);
        }

        public void DragPaintAtLocation (int x, int y) {
            PaintAtLocation(x, y);
        }

        public void PaintAtLocation(int x, int y) {
            if(_decoration == null) {
                return;
            }
            
            int numFrames = _decoration.Frames.Length;

            if (numFrames == 1) {
                StampFrameAtLocation(_decoration.Frames[0], x, y);
                return;
            }

            // The time equals the start time only during the same frame as StartPaintAtLocation,
            // so the animation restarts at frame 0. For example, FPS 4 gives a frame duration of
            // 0.25 s.
            if (Mathf.Approximately(_startPaintTime, Time.time)) {
                _frameDuration = 1f / _decoration.FPS;
                _nextStampTime = Time.time + _frameDuration;
                _currentFrame = 0;
                StampFrameAtLocation(_decoration.Frames[0], x, y);
                return;
            }

            // Adding the duration to the old deadline keeps a steady cadence. After a long pause,
            // each call moves on only one frame until the deadline catches up. With 3 frames,
            // frame 2 wraps to (2 + 1) % 3 = 0.
            if (Time.time >= _nextStampTime) {
                _nextStampTime += _frameDuration;
                // move to next frame and loop around if at end
                _currentFrame = (_currentFrame + 1) % numFrames;
                StampFrameAtLocation(_decoration.Frames[_currentFrame], x, y);
            }
        }

        private void StampFrameAtLocation(Frame stamp, int x, int y) {
            // Determine offset from cell center
            int halfW = Mathf.FloorToInt(stamp.width * 0.5f);
            int halfH = Mathf.FloorToInt(stamp.height * 0.5f);
            int offsetX = x - halfW;
            int offsetY = y - halfH;

            // stamp extents in one line:
            int rightEdge = offsetX + stamp.width;
            int topEdge = offsetY + stamp.height;

            // Clip against left/bottom boundaries:
            int startCol = (offsetX < 0) ? -offsetX : 0;
            int startRow = (offsetY < 0) ? -offsetY : 0;

            // and then against right/top:
            int endCol = (rightEdge >= _width) ? (_width - offsetX) : stamp.width;
            int endRow = (topEdge >= _height) ? (_height - offsetY) : stamp.height;

            // now walk only in that clipped rectangle
            for (int i = startRow, bi = offsetY + startRow; i < endRow; i++, bi++) {
                for (int j = startCol, bj = offsetX + startCol; j < endCol; j++, bj++) {
                    byte color = stamp.blockColors[i * stamp.width + j];
                    // Skipping 0 leaves the board color under transparent stamp cells unchanged.
                    if (color != 0) {
                        int bytesIndex = bi * _width + bj;
                        _blockColors[bytesIndex] = color;
                    }
                }
            }
        }
    }
}
