/*
 * Receives paint-board input as grid coordinates for click, start, end, drag and drag end, and
 * exposes a byte command buffer.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    public interface IPaintBoardListener
    {
        byte[] PaintBoardCommandBuffer { get; }
        void OnPaintClick(int x, int y);
        void OnPaintStart(int x, int y);
        void OnPaintEnd(int x, int y);
        void OnPaintDrag(int x, int y);
        void OnPaintDragEnd(int x, int y);
    }
}
