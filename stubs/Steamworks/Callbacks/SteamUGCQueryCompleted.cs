// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SteamUGCQueryCompleted callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called when the call that returned the registered handle completes (ioFailure: the call failed on the way).
	/// </summary>
	public delegate void SteamUGCQueryCompletedCallback(ref SteamUGCQueryCompleted message, bool ioFailure);

	/// <summary>
	/// The result of SteamUGC.SendQueryUGCRequest: the query's handle and how many items it returned.
	/// </summary>
	public struct SteamUGCQueryCompleted
	{
		public ulong m_handle;
		public EResult m_eResult;
		public uint m_unNumResultsReturned;
		public uint m_unTotalMatchingResults;
	}
}
