// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the entry points of the Steam
// API. No Steam client runs here and no user is logged on: IsSteamRunning is false, every interface
// (SteamApps, ...) is null but those the game calls unchecked: SteamFriends (rich presence, the
// overlay), which knows no friend, and SteamUser (the score screen's local player), whose id is
// SteamID.Zero, the id a session gives its user without Steam; and no callback is ever posted.
// Callback delegates may still be registered and unregistered; they are kept, and never called.
namespace Cyrotor.Interop.Steamworks
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The Steam API: whether it runs, its interfaces, and the registration of callbacks.
	/// </summary>
	public static class SteamAPI
	{
		private static readonly Dictionary<IntPtr, Delegate> Registrations = new Dictionary<IntPtr, Delegate>();
		private static long lastRegistrationHandle;

		/// <summary>
		/// Whether a Steam client runs and the API is started: never, here.
		/// </summary>
		public static bool IsSteamRunning { get; private set; }

		public static SteamApps SteamApps { get; private set; }

		public static SteamFriends SteamFriends { get; private set; } = new SteamFriends();

		/// <summary>
		/// The game server's interface, set while a Steam game server runs (see SteamGameServer.Init).
		/// </summary>
		public static SteamGameServer SteamGameServer { get; internal set; }

		public static SteamNetworking SteamGameServerNetworking { get; internal set; }

		public static SteamMatchMaking SteamMatchMaking { get; private set; }

		public static SteamNetworking SteamNetworking { get; private set; }

		public static SteamUGC SteamUGC { get; private set; }

		public static SteamUser SteamUser { get; private set; } = new SteamUser(SteamID.Zero);

		public static SteamUserStats SteamUserStats { get; private set; }

		#region Callbacks

		public static IntPtr SteamAPI_RegisterDownloadItemResultDelegate(DownloadItemResultCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterGameLobbyJoinRequestedDelegate(GameLobbyJoinRequestedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterGameOverlayActivatedDelegate(GameOverlayActivatedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterGameRichPresenceJoinRequestedDelegate(GameRichPresenceJoinRequestedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterItemInstalledDelegate(ItemInstalledCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyChatMsgDelegate(LobbyChatMsgCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyChatUpdateDelegate(LobbyChatUpdateCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyCreatedDelegate(LobbyCreatedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyDataUpdateDelegate(LobbyDataUpdateCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyEnterDelegate(LobbyEnterCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyGameCreatedDelegate(LobbyGameCreatedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyInviteDelegate(LobbyInviteCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterLobbyKickedDelegate(LobbyKickedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterP2PSessionConnectFailDelegate(P2PSessionConnectFailCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterP2PSessionRequestDelegate(P2PSessionRequestCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterPersonaStateChangeDelegate(PersonaStateChangeCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterRemoteStoragePublishedFileSubscribedDelegate(RemoteStoragePublishedFileSubscribedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterRemoteStoragePublishedFileUnsubscribedDelegate(RemoteStoragePublishedFileUnsubscribedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSteamServerConnectFailureDelegate(SteamServerConnectFailureCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSteamServersConnectedDelegate(SteamServersConnectedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSteamServersDisconnectedDelegate(SteamServersDisconnectedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSteamShutdownDelegate(SteamShutdownCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterUserStatsReceivedDelegate(UserStatsReceivedCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterValidateAuthTicketResponseDelegate(ValidateAuthTicketResponseCallback callback, bool asGameServerCallback)
		{
			return SteamAPI.Register(callback);
		}

		#endregion

		#region Call results

		/// <summary>
		/// Registers the delegate called when the CreateItem call of that handle completes.
		/// </summary>
		public static IntPtr SteamAPI_RegisterCreateItemDelegate(ulong apiCall, CreateItemCallback callback)
		{
			return apiCall == 0UL ? IntPtr.Zero : SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterRequestLobbyListDelegate(ulong apiCall, RequestLobbyListCallback callback)
		{
			return apiCall == 0UL ? IntPtr.Zero : SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSteamUGCQueryCompletedDelegate(ulong apiCall, SteamUGCQueryCompletedCallback callback)
		{
			return apiCall == 0UL ? IntPtr.Zero : SteamAPI.Register(callback);
		}

		public static IntPtr SteamAPI_RegisterSubmitItemUpdateDelegate(ulong apiCall, SubmitItemUpdateCallback callback)
		{
			return apiCall == 0UL ? IntPtr.Zero : SteamAPI.Register(callback);
		}

		#endregion

		/// <summary>
		/// Drops a registration; an unknown or zero handle is ignored.
		/// </summary>
		internal static void Unregister(IntPtr handle)
		{
			lock (SteamAPI.Registrations)
			{
				SteamAPI.Registrations.Remove(handle);
			}
		}

		private static IntPtr Register(Delegate callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			lock (SteamAPI.Registrations)
			{
				IntPtr handle = new IntPtr(++SteamAPI.lastRegistrationHandle);
				SteamAPI.Registrations.Add(handle, callback);
				return handle;
			}
		}
	}
}
