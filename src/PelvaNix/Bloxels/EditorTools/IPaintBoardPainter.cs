/*
 * Paints at board coordinates with a chosen block color byte and brush, using separate start,
 * single and drag painting calls.
 */
using PelvaNix.Utilities.Drawing;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IPaintBoardPainter
    {
        void SetActiveBlockColor(byte b);
        void SetBrush(Brush b);
        void StartPaintAtLocation(int x, int y);
        void PaintAtLocation(int x, int y);
        void DragPaintAtLocation(int x, int y);
    }
}
