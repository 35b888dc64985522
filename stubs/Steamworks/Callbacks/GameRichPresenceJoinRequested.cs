// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the GameRichPresenceJoinRequested callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each GameRichPresenceJoinRequested posted by the Steam client.
	/// </summary>
	public delegate void GameRichPresenceJoinRequestedCallback(ref GameRichPresenceJoinRequested message);

	/// <summary>
	/// Posted when the user asked, from the Steam friends list, to join a friend's game (m_rgchConnect: the friend's connect string).
	/// </summary>
	public struct GameRichPresenceJoinRequested
	{
		public SteamID m_steamIDFriend;
		public string m_rgchConnect;
	}
}
