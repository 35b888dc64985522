// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyEnter callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyEnter posted by the Steam client.
	/// </summary>
	public delegate void LobbyEnterCallback(ref LobbyEnter message);

	/// <summary>
	/// Posted when the user entered a lobby (m_EChatRoomEnterResponse 1 on success).
	/// </summary>
	public struct LobbyEnter
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}
}
