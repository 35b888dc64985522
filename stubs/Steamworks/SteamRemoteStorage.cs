// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the kinds and visibilities of
// workshop items, as the remote storage interface names them.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Steam's remote storage: the enumerations of workshop items.
	/// </summary>
	public static class SteamRemoteStorage
	{
		/// <summary>
		/// Who can see a workshop item.
		/// </summary>
		public enum ERemoteStoragePublishedFileVisibility
		{
			Public = 0,
			FriendsOnly = 1,
			Private = 2,
		}

		/// <summary>
		/// The kind of a workshop item.
		/// </summary>
		public enum EWorkshopFileType
		{
			k_EWorkshopFileTypeFirst = 0,
			k_EWorkshopFileTypeCommunity = 0,
		}
	}
}
