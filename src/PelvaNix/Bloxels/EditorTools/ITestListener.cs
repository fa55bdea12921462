/*
 * Receives a single notification when the test button is pressed.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    public interface ITestListener
    {
        void OnTestPressed();
    }
}
