/*
 * Declares the workshop contract. CreateItem, RequestUGCDetails and SubmitItemUpdate each return a
 * ulong straight away, and their outcomes arrive through the events of matching names.
 * Subscription changes and finished downloads are reported through events alone.
 */
namespace Cyrotor.Unity.Steam
{
	using System;
	using Cyrotor.Interop.Steamworks;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Steam's user generated content: workshop items created, updated, queried and downloaded.
	/// </summary>
	public interface ISteamUGCService : IService
	{
		event EventHandler<SteamUGCDownloadItemResultEventArgs> SteamUGCDownloadItemResult;

		event EventHandler<SteamUGCCreateItemEventArgs> SteamUGCItemCreated;

		event EventHandler<SteamUGCSubmitItemUpdateEventArgs> SteamUGCItemUpdateSubmited;

		event EventHandler<SteamUGCQueryCompletedEventArgs> SteamUGCQueryCompleted;

		event EventHandler<SteamUGCRemoteStoragePublishedFileSubscribedEventArgs> SteamUGCRemoteStoragePublishedFileSubscribed;

		event EventHandler<SteamUGCRemoteStoragePublishedFileUnsubscribedEventArgs> SteamUGCRemoteStoragePublishedFileUnsubscribed;

		ulong PublishedFileId { get; }

		SteamUGC SteamUGC { get; }

		ulong CreateItem(uint consumerApplicationId, SteamRemoteStorage.EWorkshopFileType workshopFileType);

		/// <summary>
		/// The count of identifiers is passed apart from the array.
		/// </summary>
		ulong RequestUGCDetails(ulong[] publishedFileIDs, uint numberOfPublishedFileIDs);

		ulong SubmitItemUpdate(ulong updateHandle, string changeNote);
	}
}
