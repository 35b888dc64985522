// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyGameCreated callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyGameCreated posted by the Steam client.
	/// </summary>
	public delegate void LobbyGameCreatedCallback(ref LobbyGameCreated message);

	/// <summary>
	/// Posted when a lobby's game server has been set.
	/// </summary>
	public struct LobbyGameCreated
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDGameServer;
		public uint m_unIP;
		public ushort m_usPort;
	}
}
