/*
 * Exposes Steam matchmaking, the overlay and Steam's notifications through one manager that is
 * published as four service interfaces. BindServices asks once whether Steam runs. Only if it
 * does, the manager keeps the matchmaking interface and registers native callbacks. Those
 * callbacks are stored in static delegates and forward each message through Raise to the matching
 * event of this instance. Most lobby calls go through CheckSteamMatchMaking and throw when Steam
 * is absent or after Releasing has cleared the interface. Releasing raises SteamShutdown, unbinds
 * every callback and drops the interface, in that order.
 */
namespace Cyrotor.Unity.Steam
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using Cyrotor.Interop.Steamworks;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Session;

	/// <summary>
	/// Publishes the Steam services, whether Steam runs or not: without Steam, IsSteamRunning is
	/// false, no notification is ever raised, and the lobby members refuse to work. With Steam,
	/// the client's and game server's notifications are bound to the services' events.
	/// </summary>
	[Diagnostics.TagAttribute("Steam")]
	public class SteamManager : Manager, IService, ISteamService, ISteamClientService, ISteamServerService, ISteamMatchMakingService
	{
		/// <summary>
		/// GetChatMessage allocates a buffer of this many bytes for each chat entry and passes the
		/// same size to the native call as the limit.
		/// </summary>
		private const int MaximumChatMessageLength = 4096;

		public event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

		public event EventHandler<SteamShutdownEventArgs> SteamShutdown;

		public event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

		public event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;

		public event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		public event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

		public event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

		public event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;

		public event EventHandler<SteamLobbyChatMsgEventArgs> SteamLobbyChatMsg;

		public event EventHandler<SteamLobbyChatUpdateEventArgs> SteamLobbyChatUpdate;

		public event EventHandler<SteamLobbyCreatedEventArgs> SteamLobbyCreated;

		public event EventHandler<SteamLobbyDataUpdateEventArgs> SteamLobbyDataUpdate;

		public event EventHandler<SteamLobbyEnterEventArgs> SteamLobbyEnter;

		public event EventHandler<SteamLobbyGameCreatedEventArgs> SteamLobbyGameCreated;

		public event EventHandler<SteamLobbyInviteEventArgs> SteamLobbyInvite;

		public event EventHandler<SteamLobbyKickedEventArgs> SteamLobbyKicked;

		/// <summary>
		/// Set once in BindServices; every later check reads this cached value instead of asking
		/// Steam again.
		/// </summary>
		public bool IsSteamRunning { get; private set; }

		/// <summary>
		/// Null until BindServices finds Steam running, and null again after Releasing.
		/// </summary>
		public SteamMatchMaking SteamMatchMaking { get; private set; }

		/// <summary>
		/// Holds every native registration so Releasing can undo them together; stays null when
		/// Steam was not running.
		/// </summary>
		private Callbacks SteamCallbacks { get; set; }

		public override IEnumerator BindServices()
		{
			// The base services are bound first, so they are in place before these interfaces are
			// published.
			yield return base.BindServices();
			this.IsSteamRunning = SteamAPI.IsSteamRunning;
			if (this.IsSteamRunning)
			{
				this.SteamMatchMaking = SteamAPI.SteamMatchMaking;
				this.BindSteamCallbacks();
			}
			else
			{
				Diagnostics.LogWarning("Steam is not running; the Steam services are published without it.");
			}

			// All four interfaces are added even without Steam, so consumers can still resolve
			// them and test IsSteamRunning before calling lobby members.
			Services.AddService<ISteamService>(this);
			Services.AddService<ISteamClientService>(this);
			Services.AddService<ISteamServerService>(this);
			Services.AddService<ISteamMatchMakingService>(this);
		}

		public void ActivateGameOverlayToWebPage(string url)
		{
			// Without Steam, or without a friends interface, the request is dropped without error.
			if (this.IsSteamRunning && SteamAPI.SteamFriends != null)
			{
				SteamAPI.SteamFriends.ActivateGameOverlayToWebPage(url);
			}
		}

		public void CreateLobby(SessionMode sessionMode, int maximumNumberOfLobbyMembers)
		{
			SteamMatchMaking.ELobbyType lobbyType;
			// Private maps to a private lobby and Protected to friends-only; any other mode,
			// including values outside the enum, falls to public.
			switch (sessionMode)
			{
				case SessionMode.Private:
					lobbyType = SteamMatchMaking.ELobbyType.k_ELobbyTypePrivate;
					break;
				case SessionMode.Protected:
					lobbyType = SteamMatchMaking.ELobbyType.k_ELobbyTypeFriendsOnly;
					break;
				default:
					lobbyType = SteamMatchMaking.ELobbyType.k_ELobbyTypePublic;
					break;
			}

			// Throws InvalidOperationException without Steam. The new lobby only arrives later
			// through SteamLobbyCreated, and GetCreatedLobby reads it from there.
			this.CheckSteamMatchMaking().CreateLobby(lobbyType, maximumNumberOfLobbyMembers);
		}

		public void JoinLobby(SteamID steamIDLobby)
		{
			this.CheckSteamMatchMaking().JoinLobby(steamIDLobby);
		}

		public void LeaveLobby(SteamID steamIDLobby)
		{
			// Unlike the other lobby members, this does not throw, so it can be called when Steam
			// is absent or after Releasing.
			if (this.SteamMatchMaking != null)
			{
				this.SteamMatchMaking.LeaveLobby(steamIDLobby);
			}
		}

		/// <summary>
		/// This is an iterator, so CheckSteamMatchMaking runs on the first MoveNext, not at the
		/// call; that is where the exception appears. The count is read once, and an index whose
		/// lookup fails is skipped. For example, a count of 3 with one failed lookup yields 2
		/// pairs.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetLobbyData(SteamID steamIDLobby)
		{
			SteamMatchMaking steamMatchMaking = this.CheckSteamMatchMaking();
			int count = steamMatchMaking.GetLobbyDataCount(steamIDLobby);
			for (int index = 0; index < count; index++)
			{
				string key;
				string value;
				if (steamMatchMaking.GetLobbyDataByIndex(steamIDLobby, index, out key, out value))
				{
					yield return new KeyValuePair<string, string>(key, value);
				}
			}
		}

		public void SetLobbyData(SteamID steamIDLobby, string key, string value)
		{
			this.CheckSteamMatchMaking().SetLobbyData(steamIDLobby, key, value);
		}

		public void SetLobbyMemberData(SteamID steamIDLobby, string key, string value)
		{
			this.CheckSteamMatchMaking().SetLobbyMemberData(steamIDLobby, key, value);
		}

		public SteamID[] GetLobbyMembers(SteamID steamIDLobby)
		{
			SteamMatchMaking steamMatchMaking = this.CheckSteamMatchMaking();
			// The array is sized from the member count at this moment, and each slot is filled by
			// its index; an empty lobby gives an empty array.
			SteamID[] members = new SteamID[steamMatchMaking.GetNumLobbyMembers(steamIDLobby)];
			for (int index = 0; index < members.Length; index++)
			{
				members[index] = steamMatchMaking.GetLobbyMemberByIndex(steamIDLobby, index);
			}

			return members;
		}

		public SteamID GetLobbyOwner(SteamID steamIDLobby)
		{
			return this.CheckSteamMatchMaking().GetLobbyOwner(steamIDLobby);
		}

		public void SendLobbyChatMessage(SteamID steamIDLobby, string message)
		{
			// A null message sends zero bytes. The length passed is the UTF-8 byte count, not the
			// character count: "é" is one character but 2 bytes.
			byte[] bytes = Encoding.UTF8.GetBytes(message ?? string.Empty);
			this.CheckSteamMatchMaking().SendLobbyChatMsg(steamIDLobby, bytes, bytes.Length);
		}

		public SteamID GetCreatedLobby(SteamLobbyCreatedEventArgs e)
		{
			// A failed creation gives SteamID.Zero rather than an exception, so callers compare
			// the result with SteamID.Zero.
			if (e.Message.m_eResult != EResult.k_EResultOK)
			{
				return SteamID.Zero;
			}

			return new SteamID(e.Message.m_ulSteamIDLobby);
		}

		/// <summary>
		/// No result check here, unlike GetCreatedLobby; the lobby id is taken from the message as
		/// it is.
		/// </summary>
		public SteamID GetEnteredLobby(SteamLobbyEnterEventArgs e)
		{
			return new SteamID(e.Message.m_ulSteamIDLobby);
		}

		public void GetDataUpdate(SteamLobbyDataUpdateEventArgs e, out SteamID steamIDLobby, out SteamID steamIDMember)
		{
			steamIDLobby = new SteamID(e.Message.m_ulSteamIDLobby);
			steamIDMember = new SteamID(e.Message.m_ulSteamIDMember);
		}

		public void GetChatUpdate(SteamLobbyChatUpdateEventArgs e, out SteamID steamIDLobby, out SteamID steamIDUserChanged, out SteamID steamIDMakingChange, out LobbyChatUpdateStateChange stateChange)
		{
			steamIDLobby = new SteamID(e.Message.m_ulSteamIDLobby);
			steamIDUserChanged = new SteamID(e.Message.m_ulSteamIDUserChanged);
			steamIDMakingChange = new SteamID(e.Message.m_ulSteamIDMakingChange);
			// The raw flag value is cast as it is, so a message carrying several flags stays a
			// combination.
			stateChange = (LobbyChatUpdateStateChange)e.Message.m_rgfChatMemberStateChange;
		}

		public string GetChatMessage(SteamLobbyChatMsgEventArgs e, SteamID steamIDLobby, out SteamID steamIDUser)
		{
			byte[] bytes = new byte[SteamManager.MaximumChatMessageLength];
			// The lobby and the entry are both taken from the message, and the chat id picks the
			// entry. The return value is the number of bytes written into the buffer.
			int length = this.CheckSteamMatchMaking().GetLobbyChatEntry(new SteamID(e.Message.m_ulSteamIDLobby), (int)e.Message.m_iChatID, out steamIDUser, bytes, bytes.Length);
			// A length of zero or less means no entry was read; callers get null, not an empty
			// string.
			if (length <= 0)
			{
				return null;
			}

			// Only the reported bytes are decoded, and trailing NULs counted in them are removed.
			// For example, the bytes "hi\0" with length 3 give "hi".
			return Encoding.UTF8.GetString(bytes, 0, length).TrimEnd('\0');
		}

		protected override void Releasing()
		{
			// Listeners hear SteamShutdown on release as well as from Steam's own notification,
			// but only when Steam was running.
			if (this.IsSteamRunning && this.SteamShutdown != null)
			{
				this.SteamShutdown(this, new SteamShutdownEventArgs());
			}

			if (this.SteamCallbacks != null)
			{
				// The callbacks are unbound before the reference is dropped, so native code stops
				// calling into this instance.
				this.SteamCallbacks.UnbindAll();
				this.SteamCallbacks = null;
			}

			// Clearing this makes every later CheckSteamMatchMaking call throw, even though
			// IsSteamRunning stays true.
			this.SteamMatchMaking = null;
			base.Releasing();
		}

		private SteamMatchMaking CheckSteamMatchMaking()
		{
			// Both conditions are needed: IsSteamRunning covers a missing Steam, and the null test
			// covers an interface cleared by Releasing.
			if (!this.IsSteamRunning || this.SteamMatchMaking == null)
			{
				throw new InvalidOperationException("Steam is not running.");
			}

			return this.SteamMatchMaking;
		}

		private void BindSteamCallbacks()
		{
			this.SteamCallbacks = new Callbacks();
			// Each lambda captures this instance and reads the event at the moment the message
			// arrives, so handlers added after binding are still called. A second bind replaces
			// the stored delegates.
			SteamCallbackDelegates.SteamShutdown = (ref SteamShutdown message) => this.Raise(this.SteamShutdown, new SteamShutdownEventArgs());
			SteamCallbackDelegates.GameLobbyJoinRequested = (ref GameLobbyJoinRequested message) => this.Raise(this.SteamGameLobbyJoinRequested, new SteamGameLobbyJoinRequestedEventArgs(message));
			SteamCallbackDelegates.P2PSessionConnectFail = (ref P2PSessionConnectFail message) => this.Raise(this.ClientP2PSessionConnectFail, new P2PSessionConnectFailEventArgs(message));
			SteamCallbackDelegates.P2PSessionRequest = (ref P2PSessionRequest message) => this.Raise(this.ClientP2PSessionRequest, new P2PSessionRequestEventArgs(message));
			SteamCallbackDelegates.ServerP2PSessionRequest = (ref P2PSessionRequest message) => this.Raise(this.ServerP2PSessionRequest, new P2PSessionRequestEventArgs(message));
			SteamCallbackDelegates.SteamServersConnected = (ref SteamServersConnected message) => this.Raise(this.ServerSteamServersConnected, new SteamServersConnectedEventArgs(message));
			SteamCallbackDelegates.SteamServerConnectFailure = (ref SteamServerConnectFailure message) => this.Raise(this.ServerSteamServerConnectFailure, new SteamServerConnectFailureEventArgs(message));
			SteamCallbackDelegates.SteamServersDisconnected = (ref SteamServersDisconnected message) => this.Raise(this.ServerSteamServersDisconnected, new SteamServersDisconnectedEventArgs(message));
			SteamCallbackDelegates.LobbyChatMsg = (ref LobbyChatMsg message) => this.Raise(this.SteamLobbyChatMsg, new SteamLobbyChatMsgEventArgs(message));
			SteamCallbackDelegates.LobbyChatUpdate = (ref LobbyChatUpdate message) => this.Raise(this.SteamLobbyChatUpdate, new SteamLobbyChatUpdateEventArgs(message));
			SteamCallbackDelegates.LobbyCreated = (ref LobbyCreated message) => this.Raise(this.SteamLobbyCreated, new SteamLobbyCreatedEventArgs(message));
			SteamCallbackDelegates.LobbyDataUpdate = (ref LobbyDataUpdate message) => this.Raise(this.SteamLobbyDataUpdate, new SteamLobbyDataUpdateEventArgs(message));
			SteamCallbackDelegates.LobbyEnter = (ref LobbyEnter message) => this.Raise(this.SteamLobbyEnter, new SteamLobbyEnterEventArgs(message));
			SteamCallbackDelegates.LobbyGameCreated = (ref LobbyGameCreated message) => this.Raise(this.SteamLobbyGameCreated, new SteamLobbyGameCreatedEventArgs(message));
			SteamCallbackDelegates.LobbyInvite = (ref LobbyInvite message) => this.Raise(this.SteamLobbyInvite, new SteamLobbyInviteEventArgs(message));
			SteamCallbackDelegates.LobbyKicked = (ref LobbyKicked message) => this.Raise(this.SteamLobbyKicked, new SteamLobbyKickedEventArgs(message));
			// The second argument is false for the client's notifications and true for the game
			// server's, matching the Client and Server events they feed. P2PSessionRequest is
			// registered once for each side.
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterSteamShutdownDelegate(SteamCallbackDelegates.SteamShutdown, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterGameLobbyJoinRequestedDelegate(SteamCallbackDelegates.GameLobbyJoinRequested, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterP2PSessionConnectFailDelegate(SteamCallbackDelegates.P2PSessionConnectFail, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterP2PSessionRequestDelegate(SteamCallbackDelegates.P2PSessionRequest, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterP2PSessionRequestDelegate(SteamCallbackDelegates.ServerP2PSessionRequest, true));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterSteamServersConnectedDelegate(SteamCallbackDelegates.SteamServersConnected, true));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterSteamServerConnectFailureDelegate(SteamCallbackDelegates.SteamServerConnectFailure, true));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterSteamServersDisconnectedDelegate(SteamCallbackDelegates.SteamServersDisconnected, true));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyChatMsgDelegate(SteamCallbackDelegates.LobbyChatMsg, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyChatUpdateDelegate(SteamCallbackDelegates.LobbyChatUpdate, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyCreatedDelegate(SteamCallbackDelegates.LobbyCreated, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyDataUpdateDelegate(SteamCallbackDelegates.LobbyDataUpdate, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyEnterDelegate(SteamCallbackDelegates.LobbyEnter, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyGameCreatedDelegate(SteamCallbackDelegates.LobbyGameCreated, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyInviteDelegate(SteamCallbackDelegates.LobbyInvite, false));
			this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterLobbyKickedDelegate(SteamCallbackDelegates.LobbyKicked, false));
		}

		/// <summary>
		/// The event's value is passed in as an argument, so an unsubscribe that happens after the
		/// read cannot turn the call into a null invocation.
		/// </summary>
		private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
		{
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Holds the delegates bound to Steam, so they live as long as native code may call them.
		/// </summary>
		private static class SteamCallbackDelegates
		{
			/// <summary>
			/// There is one field per registration. Each must stay assigned while its registration
			/// is bound, or native code could call a collected delegate.
			/// </summary>
			public static SteamShutdownCallback SteamShutdown;

			public static GameLobbyJoinRequestedCallback GameLobbyJoinRequested;

			public static P2PSessionConnectFailCallback P2PSessionConnectFail;

			public static P2PSessionRequestCallback P2PSessionRequest;

			/// <summary>
			/// This is a separate field from P2PSessionRequest because the same callback type is
			/// registered twice, and one field could keep only one of the two delegates alive.
			/// </summary>
			public static P2PSessionRequestCallback ServerP2PSessionRequest;

			public static SteamServersConnectedCallback SteamServersConnected;

			public static SteamServerConnectFailureCallback SteamServerConnectFailure;

			public static SteamServersDisconnectedCallback SteamServersDisconnected;

			public static LobbyChatMsgCallback LobbyChatMsg;

			public static LobbyChatUpdateCallback LobbyChatUpdate;

			public static LobbyCreatedCallback LobbyCreated;

			public static LobbyDataUpdateCallback LobbyDataUpdate;

			public static LobbyEnterCallback LobbyEnter;

			public static LobbyGameCreatedCallback LobbyGameCreated;

			public static LobbyInviteCallback LobbyInvite;

			/// <summary>
			/// This field is registered last in BindSteamCallbacks; a new notification needs a
			/// field here, a lambda and a Bind call, added together.
			/// </summary>
			public static LobbyKickedCallback LobbyKicked;
		}
	}
}
