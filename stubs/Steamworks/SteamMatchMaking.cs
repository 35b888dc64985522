// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the lobbies (matchmaking)
// interface. SteamAPI.SteamMatchMaking is null here, since no Steam client runs; without Steam no
// lobby can be made, joined or listed: such calls return the invalid handle 0 and no callback
// follows, the user is in no lobby, and data set on a lobby is kept and given back.
namespace Cyrotor.Interop.Steamworks
{
	using System.Collections.Generic;

	/// <summary>
	/// Steam lobbies: creating, joining, listing them, their data and members.
	/// </summary>
	public class SteamMatchMaking
	{
		private readonly Dictionary<ulong, Dictionary<string, string>> lobbyData = new Dictionary<ulong, Dictionary<string, string>>();
		private readonly Dictionary<ulong, Dictionary<string, string>> lobbyMemberData = new Dictionary<ulong, Dictionary<string, string>>();
		private readonly Dictionary<ulong, SteamID> lobbyGameServers = new Dictionary<ulong, SteamID>();

		internal SteamMatchMaking()
		{
		}

		/// <summary>
		/// Who may find and join a lobby.
		/// </summary>
		public enum ELobbyType
		{
			k_ELobbyTypePrivate = 0,
			k_ELobbyTypeFriendsOnly = 1,
			k_ELobbyTypePublic = 2,
		}

		/// <summary>
		/// Asks Steam for a new lobby; LobbyCreated answers. No lobby can be made here.
		/// </summary>
		public ulong CreateLobby(ELobbyType lobbyType, int maxMembers)
		{
			return 0UL;
		}

		/// <summary>
		/// The lobby value of that key; empty when it is not set.
		/// </summary>
		public string GetLobbyData(SteamID steamIDLobby, string key)
		{
			Dictionary<string, string> data;
			string value;
			if (steamIDLobby != null && this.lobbyData.TryGetValue((ulong)steamIDLobby, out data) && data.TryGetValue(key, out value))
			{
				return value;
			}

			return string.Empty;
		}

		/// <summary>
		/// Reads a chat message of a lobby (see LobbyChatMsg) into the buffer, and gives its
		/// length. No message reaches a lobby here, so none is read.
		/// </summary>
		public int GetLobbyChatEntry(SteamID steamIDLobby, int chatID, out SteamID steamIDUser, byte[] data, int dataSize)
		{
			steamIDUser = SteamID.Zero;
			return 0;
		}

		/// <summary>
		/// The key and value of a lobby's data at that index, in the order they were first set.
		/// </summary>
		public bool GetLobbyDataByIndex(SteamID steamIDLobby, int dataIndex, out string key, out string value)
		{
			key = string.Empty;
			value = string.Empty;
			Dictionary<string, string> data;
			if (steamIDLobby == null || !this.lobbyData.TryGetValue((ulong)steamIDLobby, out data) || dataIndex < 0 || dataIndex >= data.Count)
			{
				return false;
			}

			KeyValuePair<string, string> pair = new List<KeyValuePair<string, string>>(data)[dataIndex];
			key = pair.Key;
			value = pair.Value;
			return true;
		}

		/// <summary>
		/// How many keys are set on a lobby.
		/// </summary>
		public int GetLobbyDataCount(SteamID steamIDLobby)
		{
			Dictionary<string, string> data;
			if (steamIDLobby == null || !this.lobbyData.TryGetValue((ulong)steamIDLobby, out data))
			{
				return 0;
			}

			return data.Count;
		}

		/// <summary>
		/// The game server set on a lobby; false when none is.
		/// </summary>
		public bool GetLobbyGameServer(SteamID steamIDLobby, out uint gameServerIP, out ushort gameServerPort, out SteamID steamIDGameServer)
		{
			gameServerIP = 0U;
			gameServerPort = 0;
			steamIDGameServer = null;
			if (steamIDLobby == null || !this.lobbyGameServers.TryGetValue((ulong)steamIDLobby, out steamIDGameServer))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The member of a lobby at that index; the user is in no lobby here, so there is none.
		/// </summary>
		public SteamID GetLobbyMemberByIndex(SteamID steamIDLobby, int memberIndex)
		{
			return SteamID.Zero;
		}

		/// <summary>
		/// The user's own value of that key in a lobby; empty when it is not set.
		/// </summary>
		public string GetLobbyMemberData(SteamID steamIDLobby, SteamID steamIDUser, string key)
		{
			Dictionary<string, string> data;
			string value;
			if (steamIDLobby != null && this.lobbyMemberData.TryGetValue((ulong)steamIDLobby, out data) && data.TryGetValue(key, out value))
			{
				return value;
			}

			return string.Empty;
		}

		/// <summary>
		/// The owner of a lobby; the user is in no lobby here, so Zero.
		/// </summary>
		public SteamID GetLobbyOwner(SteamID steamIDLobby)
		{
			return SteamID.Zero;
		}

		/// <summary>
		/// How many users are in a lobby; the user is in none here.
		/// </summary>
		public int GetNumLobbyMembers(SteamID steamIDLobby)
		{
			return 0;
		}

		/// <summary>
		/// Asks Steam to enter a lobby; LobbyEnter answers. No lobby can be joined here.
		/// </summary>
		public ulong JoinLobby(SteamID steamIDLobby)
		{
			return 0UL;
		}

		/// <summary>
		/// Leaves a lobby and forgets what was set on it.
		/// </summary>
		public void LeaveLobby(SteamID steamIDLobby)
		{
			if (steamIDLobby == null)
			{
				return;
			}

			this.lobbyData.Remove((ulong)steamIDLobby);
			this.lobbyMemberData.Remove((ulong)steamIDLobby);
			this.lobbyGameServers.Remove((ulong)steamIDLobby);
		}

		/// <summary>
		/// Asks Steam for the list of lobbies; RequestLobbyList answers. None can be listed here.
		/// </summary>
		public ulong RequestLobbyList()
		{
			return 0UL;
		}

		/// <summary>
		/// Sends a chat message to a lobby's members; nothing can be sent here.
		/// </summary>
		public bool SendLobbyChatMsg(SteamID steamIDLobby, byte[] message, int messageSize)
		{
			return false;
		}

		/// <summary>
		/// Sets a lobby value of that key, kept for GetLobbyData.
		/// </summary>
		public bool SetLobbyData(SteamID steamIDLobby, string key, string value)
		{
			if (steamIDLobby == null || string.IsNullOrEmpty(key))
			{
				return false;
			}

			SteamMatchMaking.Set(this.lobbyData, (ulong)steamIDLobby, key, value);
			return true;
		}

		/// <summary>
		/// Sets the game server of a lobby, kept for GetLobbyGameServer.
		/// </summary>
		public void SetLobbyGameServer(SteamID steamIDLobby, uint gameServerIP, ushort gameServerPort, SteamID steamIDGameServer)
		{
			if (steamIDLobby == null)
			{
				return;
			}

			this.lobbyGameServers[(ulong)steamIDLobby] = steamIDGameServer;
		}

		/// <summary>
		/// Sets the user's own value of that key in a lobby, kept for GetLobbyMemberData.
		/// </summary>
		public void SetLobbyMemberData(SteamID steamIDLobby, string key, string value)
		{
			if (steamIDLobby == null || string.IsNullOrEmpty(key))
			{
				return;
			}

			SteamMatchMaking.Set(this.lobbyMemberData, (ulong)steamIDLobby, key, value);
		}

		private static void Set(Dictionary<ulong, Dictionary<string, string>> table, ulong lobby, string key, string value)
		{
			Dictionary<string, string> data;
			if (!table.TryGetValue(lobby, out data))
			{
				data = new Dictionary<string, string>();
				table.Add(lobby, data);
			}

			data[key] = value ?? string.Empty;
		}
	}
}
