// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the P2PSessionConnectFail callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each P2PSessionConnectFail posted by the Steam client.
	/// </summary>
	public delegate void P2PSessionConnectFailCallback(ref P2PSessionConnectFail message);

	/// <summary>
	/// Posted when a peer-to-peer session with a remote user failed (m_eP2PSessionError: why).
	/// </summary>
	public struct P2PSessionConnectFail
	{
		public SteamID m_steamIDRemote;
		public byte m_eP2PSessionError;
	}
}
