// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyKicked callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyKicked posted by the Steam client.
	/// </summary>
	public delegate void LobbyKickedCallback(ref LobbyKicked message);

	/// <summary>
	/// Posted when the user has been kicked from a lobby.
	/// </summary>
	public struct LobbyKicked
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDAdmin;
		public bool m_bKickedDueToDisconnect;
	}
}
