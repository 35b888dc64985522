// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyChatUpdate callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyChatUpdate posted by the Steam client.
	/// </summary>
	public delegate void LobbyChatUpdateCallback(ref LobbyChatUpdate message);

	/// <summary>
	/// Posted when a user entered or left a lobby (m_rgfChatMemberStateChange: the change, as flags).
	/// </summary>
	public struct LobbyChatUpdate
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUserChanged;
		public ulong m_ulSteamIDMakingChange;
		public uint m_rgfChatMemberStateChange;
	}
}
