/*
 * Capture listener whose three calls each return a capture manager.
 */
namespace PelvaNix.Bloxels
{
	public interface IEditorCaptureListener
	{
		Capture.Bloxels2.Bloxels2CaptureManager TryCreateCapture();
		Capture.Bloxels2.Bloxels2CaptureManager ShowCapture();
		Capture.Bloxels2.Bloxels2CaptureManager OnCaptureClicked();
	}
}
