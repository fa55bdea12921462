/*
 * Handles server errors with or without a custom message and exposes the notification center.
 */
namespace PelvaNix.Bloxels.EduWebservice
{
    public interface IHandleServerError
	{
		void HandleServerError(ServerError error);
		void HandleServerErrorWithMessage(ServerError error, string message);
		NotificationCenter Notifications { get; }
	}
}
