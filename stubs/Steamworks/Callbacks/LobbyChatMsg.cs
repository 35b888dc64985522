// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the LobbyChatMsg callback's message
// and the delegate that receives it. No Steam client runs here, so none is ever posted.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// Called for each LobbyChatMsg posted by the Steam client.
	/// </summary>
	public delegate void LobbyChatMsgCallback(ref LobbyChatMsg message);

	/// <summary>
	/// Posted when a chat message reached a lobby; SteamMatchMaking.GetLobbyChatEntry reads it.
	/// </summary>
	public struct LobbyChatMsg
	{
		public ulong m_ulSteamIDLobby;
		public ulong m_ulSteamIDUser;
		public byte m_eChatEntryType;
		public uint m_iChatID;
	}
}
