// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyDataUpdate callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyDataUpdate posted by the Steam client.
	/// </summary>
	public delegate void LobbyDataUpdateCallback(ref LobbyDataUpdate message);

	/// <summary>
	/// Posted when the data of a lobby, or of one of its members (m_ulSteamIDMember), changed.
	/// </summary>
	public struct LobbyDataUpdate
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDMember;
		public bool m_bSuccess;
	}
}
