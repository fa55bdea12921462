/*
 * Lists capture-flow events as byte-sized values: board tracking, classification, logo checks,
 * buffering, and the confirm, dismiss and repeat choices.
 */
namespace PelvaNix.Bloxels.Capture.Events
{


	public enum CaptureEvent : byte
	{
		BoardFound,
		BoardLost,
		BoardTracked,
		FullBoardNotVisible,
		ClassificationStart,
		ClassificationComplete,
		FirstLogoVerification,
		LogoVerified,
		LogoTakingTooLong,
		BufferFull,
		ProcessPass,
		CaptureConfirm,
		CaptureDismiss,
		CaptureRepeat,
	}
}
