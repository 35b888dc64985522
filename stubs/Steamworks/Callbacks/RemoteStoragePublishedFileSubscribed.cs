// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the RemoteStoragePublishedFileSubscribed callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each RemoteStoragePublishedFileSubscribed posted by the Steam client.
	/// </summary>
	public delegate void RemoteStoragePublishedFileSubscribedCallback(ref RemoteStoragePublishedFileSubscribed message);

	/// <summary>
	/// Posted when the user subscribed to a workshop item.
	/// </summary>
	public struct RemoteStoragePublishedFileSubscribed
	{
		public ulong m_nPublishedFileId;
		public uint m_nAppID;
	}
}
