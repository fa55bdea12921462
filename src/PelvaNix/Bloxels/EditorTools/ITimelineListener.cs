/*
 * Handles timeline edits: inserting a given frame at an index, inserting to the left or right,
 * pressing a frame by index, and deletion.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
	public interface ITimelineListener
	{
        void OnInsertFrame(Frame frame, int index);
		void OnInsertFrameLeft();
		void OnInsertFrameRight();
		void OnFramePressed(int index);
        void OnFrameDeleted();
    }
}
