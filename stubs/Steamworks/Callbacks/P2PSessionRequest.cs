// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the P2PSessionRequest callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each P2PSessionRequest posted by the Steam client.
	/// </summary>
	public delegate void P2PSessionRequestCallback(ref P2PSessionRequest message);

	/// <summary>
	/// Posted when a remote user wants to open a peer-to-peer session with the user.
	/// </summary>
	public struct P2PSessionRequest
	{
		public SteamID m_steamIDRemote;
	}
}
