// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyCreated callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyCreated posted by the Steam client.
	/// </summary>
	public delegate void LobbyCreatedCallback(ref LobbyCreated message);

	/// <summary>
	/// Posted when a lobby asked for with SteamMatchMaking.CreateLobby has been created.
	/// </summary>
	public struct LobbyCreated
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}
}
