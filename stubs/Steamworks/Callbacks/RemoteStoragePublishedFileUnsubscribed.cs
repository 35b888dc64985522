// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the RemoteStoragePublishedFileUnsubscribed callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each RemoteStoragePublishedFileUnsubscribed posted by the Steam client.
	/// </summary>
	public delegate void RemoteStoragePublishedFileUnsubscribedCallback(ref RemoteStoragePublishedFileUnsubscribed message);

	/// <summary>
	/// Posted when the user unsubscribed from a workshop item.
	/// </summary>
	public struct RemoteStoragePublishedFileUnsubscribed
	{
		public ulong m_nPublishedFileId;
		public uint m_nAppID;
	}
}
