/*
 * Declares a contract and holds no behavior of its own. CreateLobby returns nothing, so the new
 * lobby's SteamID is read from the SteamLobbyCreated event through GetCreatedLobby, and an entered
 * lobby is read the same way through GetEnteredLobby. SteamMatchMaking exposes the interop object
 * for anything the contract lacks.
 */
namespace Cyrotor.Unity.Steam
{
	using System;
	using System.Collections.Generic;
	using Cyrotor.Interop.Steamworks;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Session;

	/// <summary>
	/// Steam's lobbies: created, joined, left, their data and members, and their notifications.
	/// The Get* members read the notifications' messages, so sessions need not know them.
	/// </summary>
	public interface ISteamMatchMakingService : IService
	{
		event EventHandler<SteamLobbyChatMsgEventArgs> SteamLobbyChatMsg;

		event EventHandler<SteamLobbyChatUpdateEventArgs> SteamLobbyChatUpdate;

		event EventHandler<SteamLobbyCreatedEventArgs> SteamLobbyCreated;

		event EventHandler<SteamLobbyDataUpdateEventArgs> SteamLobbyDataUpdate;

		event EventHandler<SteamLobbyEnterEventArgs> SteamLobbyEnter;

		event EventHandler<SteamLobbyGameCreatedEventArgs> SteamLobbyGameCreated;

		event EventHandler<SteamLobbyInviteEventArgs> SteamLobbyInvite;

		event EventHandler<SteamLobbyKickedEventArgs> SteamLobbyKicked;

		SteamMatchMaking SteamMatchMaking { get; }

		void CreateLobby(SessionMode sessionMode, int maximumNumberOfLobbyMembers);

		void JoinLobby(SteamID steamIDLobby);

		void LeaveLobby(SteamID steamIDLobby);

		IEnumerable<KeyValuePair<string, string>> GetLobbyData(SteamID steamIDLobby);

		void SetLobbyData(SteamID steamIDLobby, string key, string value);

		void SetLobbyMemberData(SteamID steamIDLobby, string key, string value);

		SteamID[] GetLobbyMembers(SteamID steamIDLobby);

		SteamID GetLobbyOwner(SteamID steamIDLobby);

		void SendLobbyChatMessage(SteamID steamIDLobby, string message);

		SteamID GetCreatedLobby(SteamLobbyCreatedEventArgs e);

		SteamID GetEnteredLobby(SteamLobbyEnterEventArgs e);

		void GetDataUpdate(SteamLobbyDataUpdateEventArgs e, out SteamID steamIDLobby, out SteamID steamIDMember);

		/// <summary>
		/// One event argument yields four results: the lobby, the member whose state changed, the
		/// member who made the change, and the kind of change.
		/// </summary>
		void GetChatUpdate(SteamLobbyChatUpdateEventArgs e, out SteamID steamIDLobby, out SteamID steamIDUserChanged, out SteamID steamIDMakingChange, out LobbyChatUpdateStateChange stateChange);

		/// <summary>
		/// Unlike the other Get* members, this one takes the lobby SteamID as an input. The sender
		/// comes back through steamIDUser and the text as the return value.
		/// </summary>
		string GetChatMessage(SteamLobbyChatMsgEventArgs e, SteamID steamIDLobby, out SteamID steamIDUser);
	}
}
