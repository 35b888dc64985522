// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the workshop (user generated
// content) interface. SteamAPI.SteamUGC is null here, since no Steam client runs; and as no user is
// logged on, no call is made: each returns the invalid handle 0 and no callback follows.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Workshop items: creating, updating, querying and subscribing to them.
	/// </summary>
	public class SteamUGC
	{
		internal SteamUGC()
		{
		}

		/// <summary>
		/// Where the upload of an item update stands.
		/// </summary>
		public enum EItemUpdateStatus
		{
			Invalid = 0,
			PreparingConfig = 1,
			PreparingContent = 2,
			UploadingContent = 3,
			UploadingPreviewFile = 4,
			CommittingChanges = 5,
		}

		public ulong CreateItem(uint consumerAppId, SteamRemoteStorage.EWorkshopFileType fileType)
		{
			return 0UL;
		}

		public ulong CreateQueryUGCDetailsRequest(ref ulong[] publishedFileIDs, uint numberOfPublishedFileIDs)
		{
			return 0UL;
		}

		/// <summary>
		/// Reports how far the update of that handle has come; Invalid for a handle that names no
		/// update in progress.
		/// </summary>
		public EItemUpdateStatus GetItemUpdateProgress(ulong updateHandle, ref ulong bytesProcessed, ref ulong bytesTotal)
		{
			bytesProcessed = 0UL;
			bytesTotal = 0UL;
			return EItemUpdateStatus.Invalid;
		}

		/// <summary>
		/// How much of a subscribed item is downloaded; false for an item that is not downloading.
		/// </summary>
		public bool GetItemDownloadInfo(ulong publishedFileId, out ulong bytesDownloaded, out ulong bytesTotal)
		{
			bytesDownloaded = 0UL;
			bytesTotal = 0UL;
			return false;
		}

		public bool GetQueryUGCResult(ulong queryHandle, uint index, ref SteamUGCDetails details)
		{
			return false;
		}

		public bool ReleaseQueryUGCRequest(ulong queryHandle)
		{
			return false;
		}

		public ulong SendQueryUGCRequest(ulong queryHandle)
		{
			return 0UL;
		}

		public bool SetItemContent(ulong updateHandle, string contentFolder)
		{
			return false;
		}

		public bool SetItemDescription(ulong updateHandle, string description)
		{
			return false;
		}

		public bool SetItemMetadata(ulong updateHandle, string metadata)
		{
			return false;
		}

		public bool SetItemTags(ulong updateHandle, string[] tags)
		{
			return false;
		}

		public bool SetItemTitle(ulong updateHandle, string title)
		{
			return false;
		}

		public bool SetItemVisibility(ulong updateHandle, SteamRemoteStorage.ERemoteStoragePublishedFileVisibility visibility)
		{
			return false;
		}

		public ulong StartItemUpdate(uint consumerAppId, ulong publishedFileId)
		{
			return 0UL;
		}

		public ulong SubmitItemUpdate(ulong updateHandle, string changeNote)
		{
			return 0UL;
		}

		public ulong SubscribeItem(ulong publishedFileId)
		{
			return 0UL;
		}

		public ulong UnsubscribeItem(ulong publishedFileId)
		{
			return 0UL;
		}
	}
}
