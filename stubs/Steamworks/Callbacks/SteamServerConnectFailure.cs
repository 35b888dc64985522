// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the SteamServerConnectFailure callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each SteamServerConnectFailure posted by the Steam client.
	/// </summary>
	public delegate void SteamServerConnectFailureCallback(ref SteamServerConnectFailure message);

	/// <summary>
	/// Posted when the connection to the Steam servers failed.
	/// </summary>
	public struct SteamServerConnectFailure
	{
		public EResult m_eResult;
		public bool m_bStillRetrying;
	}
}
