// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the RequestLobbyList callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called when the call that returned the registered handle completes (ioFailure: the call failed on the way).
	/// </summary>
	public delegate void RequestLobbyListCallback(ref RequestLobbyList message, bool ioFailure);

	/// <summary>
	/// The result of SteamMatchMaking.RequestLobbyList: how many lobbies matched.
	/// </summary>
	public struct RequestLobbyList
	{
		public uint m_nLobbiesMatching;
	}
}
