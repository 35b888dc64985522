// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the GameLobbyJoinRequested callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each GameLobbyJoinRequested posted by the Steam client.
	/// </summary>
	public delegate void GameLobbyJoinRequestedCallback(ref GameLobbyJoinRequested message);

	/// <summary>
	/// Posted when the user asked, from the Steam friends list, to join a friend's lobby.
	/// </summary>
	public struct GameLobbyJoinRequested
	{
		public SteamID m_steamIDLobby;
		public SteamID m_steamIDFriend;
	}
}
