/*
 * Receives separate decrement and increment requests for the frames-per-second setting.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    public interface IFpsAdjustmentListener
    {
        void OnDecrementFPS();
        void OnIncrementFPS();
    }
}
