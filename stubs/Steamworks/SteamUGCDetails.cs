// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the details of one workshop item,
// as a UGC query returns them.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The details of a workshop item (SteamUGC.GetQueryUGCResult).
	/// </summary>
	public struct SteamUGCDetails
	{
		public ulong m_nPublishedFileId;
		public SteamRemoteStorage.EWorkshopFileType m_eFileType;
		public uint m_nCreatorAppID;
		public uint m_nConsumerAppID;
		public string m_rgchTitle;
		public string m_rgchDescription;
		public ulong m_ulSteamIDOwner;
		public uint m_rtimeCreated;
		public uint m_rtimeUpdated;
		public SteamRemoteStorage.ERemoteStoragePublishedFileVisibility m_eVisibility;
		public bool m_bAcceptedForUse;
		public bool m_bTagsTruncated;
		public string m_rgchTags;
		public string m_pchFileName;
		public string m_rgchURL;
		public uint m_unNumChildren;
	}
}
