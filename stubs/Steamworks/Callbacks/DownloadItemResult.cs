// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the DownloadItemResult callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each DownloadItemResult posted by the Steam client.
	/// </summary>
	public delegate void DownloadItemResultCallback(ref DownloadItemResult message);

	/// <summary>
	/// Posted when a workshop item has been downloaded, or failed to.
	/// </summary>
	public struct DownloadItemResult
	{
		public uint m_nAppID;
		public ulong m_nPublishedFileId;
		public EResult m_eResult;
	}
}
