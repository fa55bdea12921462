namespace PelvaNix.Bloxels.Capture.Bloxels2
{
    /// <summary>
    /// DoOnMainThread under the name the capture pipeline uses: the same queue, drained each frame
    /// by whichever of them is running (Bloxels2CaptureManager drains it before each frame's work).
    /// </summary>
    public class Bloxels2DoOnMainThread : DoOnMainThread
    {
    }
}
