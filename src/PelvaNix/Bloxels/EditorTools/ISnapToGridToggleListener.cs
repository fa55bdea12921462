/*
 * Receives whether grid snapping is on or off.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    public interface ISnapToGridToggleListener
    {
        void SetIsGridSnapped(bool isSnapped);
    }
}
