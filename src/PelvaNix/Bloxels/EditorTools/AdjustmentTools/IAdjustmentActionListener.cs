/*
 * Declares a single callback that receives which adjustment button type was pressed.
 */
namespace PelvaNix.Bloxels.EditorTools.AdjustmentTools
{
    public interface IAdjustmentActionListener
    {
        void OnAdjustment(AdjustmentActionButton.Type type);
    }
}
