// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyInvite callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyInvite posted by the Steam client.
	/// </summary>
	public delegate void LobbyInviteCallback(ref LobbyInvite message);

	/// <summary>
	/// Posted when a friend invited the user to a lobby.
	/// </summary>
	public struct LobbyInvite
	{
		public ulong m_ulSteamIDUser;
		public ulong m_ulSteamIDLobby;
		public ulong m_ulGameID;
	}
}
