// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the ItemInstalled callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each ItemInstalled posted by the Steam client.
	/// </summary>
	public delegate void ItemInstalledCallback(ref ItemInstalled message);

	/// <summary>
	/// Posted when a workshop item has been installed.
	/// </summary>
	public struct ItemInstalled
	{
		public uint m_nAppID;
		public ulong m_nPublishedFileId;
	}
}
