/*
 * Contract for user menu callbacks: open and close, logout, account and avatar updates, and badge
 * results or server errors.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels
{
	#region Interfaces

	public interface IUserMenuListener
	{
		void OnUpdateAccountInfo();
		void OnUserMenuOpen();
		void OnUserMenuClose();
		void OnLogout();
		void OnUpdateAvatar(UnityEngine.Texture texture, Frame frameToSave);
		void OnUserBadgesReceived(EduWebservice.Badge[] badges);
		void OnUserBadgesError(EduWebservice.ServerError error);
	}

	#endregion
}
