/*
 * Open and Join set the mode and raise Opening. A local mode then opens at once through OnOpened;
 * otherwise Steam is bound and the session waits. When the lobby enter callback arrives, the lobby
 * id is set, the members are read and OnOpened runs. Every failure goes through OnOpenFailed,
 * which unbinds Steam. IsOpening and IsOpened block a second open and make Close do nothing on a
 * closed session. Lobby values, member values and the member list are kept here, and Close empties
 * them, stops the state machine and resets the clock.
 */
namespace Cyrotor.Unity.Session
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using Cyrotor.Interop.Steamworks;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Networking;
	using Cyrotor.Unity.Steam;

	/// <summary>
	/// The lobby where players gather before and during a game. A session of a mode played on one
	/// computer (Single, SinglePlayer, Hotseat) keeps its lobby data here and needs no Steam; the
	/// other modes open a Steam lobby through ISteamMatchMakingService, and fail to open when Steam
	/// is not running. Lobby data is kept as set and converted on read, so a value set as a bool
	/// reads back as a bool or as its text.
	/// </summary>
	public class Session : IDisposable
	{
		/// <summary>
		/// Holds the values as the host set them; on a guest it holds the text read back from the
		/// Steam lobby.
		/// </summary>
		private readonly Dictionary<StaticString, object> lobbyData = new Dictionary<StaticString, object>();

		/// <summary>
		/// Keyed by the member id as a ulong, so two SteamID objects for the same member share one
		/// entry.
		/// </summary>
		private readonly Dictionary<ulong, Dictionary<StaticString, object>> lobbyMemberData = new Dictionary<ulong, Dictionary<StaticString, object>>();

		/// <summary>
		/// Filled from Steam by RefreshLobbyMembers, or with only the local user by OnOpened.
		/// </summary>
		private readonly List<SteamID> lobbyMembers = new List<SteamID>();

		/// <summary>
		/// Started by OnOpened and reset by Close, so Time reads 0 while the session is closed.
		/// </summary>
		private readonly Stopwatch stopwatch = new Stopwatch();

		/// <summary>
		/// Set only by BindSteam and cleared by UnbindSteam. While it is null, replication is
		/// skipped and chat stays local.
		/// </summary>
		private ISteamMatchMakingService steamMatchMakingService;

		public Session()
		{
			this.FiniteStateMachine = new FiniteStateMachine();
			// Every id starts as Zero, so reading one before Open gives Zero rather than null.
			this.SteamIDUser = SteamID.Zero;
			this.SteamIDLobby = SteamID.Zero;
			this.SteamIDServer = SteamID.Zero;
		}

		~Session()
		{
			// Passes false, so the finalizer raises no events and does not call Close.
			this.Dispose(false);
		}

		public event EventHandler<LobbyChatMessageEventArgs> LobbyChatMessage;

		public event EventHandler<LobbyChatUpdateEventArgs> LobbyChatUpdate;

		public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

		public event EventHandler<LobbyEnterEventArgs> LobbyEnter;

		public event EventHandler<LobbyMemberDataChangeEventArgs> LobbyMemberDataChange;

		public event EventHandler<LobbyOwnerChangeEventArgs> LobbyOwnerChange;

		public event EventHandler<SessionChangeEventArgs> SessionChange;

		public FiniteState CurrentState
		{
			get
			{
				return this.FiniteStateMachine.CurrentState;
			}
		}

		public bool IsDisposed { get; private set; }

		public bool IsHosting { get; protected set; }

		public bool IsOpened { get; private set; }

		public bool IsOpening { get; private set; }

		/// <summary>
		/// The most members the lobby takes.
		/// </summary>
		public int MaximumNumberOfLobbyMembers { get; private set; }

		public SessionMode SessionMode { get; private set; }

		public SteamID SteamIDLobby { get; private set; }

		public SteamID SteamIDServer { get; set; }

		public SteamID SteamIDUser { get; private set; }

		/// <summary>
		/// Seconds since the session was opened.
		/// </summary>
		public double Time
		{
			get
			{
				return this.stopwatch.Elapsed.TotalSeconds;
			}
		}

		protected FiniteStateMachine FiniteStateMachine { get; private set; }

		/// <summary>
		/// Whether a mode needs a Steam lobby.
		/// </summary>
		public static bool IsSteamNeeded(SessionMode sessionMode)
		{
			switch (sessionMode)
			{
				case SessionMode.Single:
				case SessionMode.SinglePlayer:
				case SessionMode.Hotseat:
					return false;
				// Every mode not listed above needs Steam.
				default:
					return true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Opens the session as its host. A mode that needs Steam fails when Steam is not running:
		/// the session stays closed, the error is logged and SessionChange reports OpenFailed with
		/// the reason.
		/// </summary>
		public virtual void Open(SessionMode sessionMode, int maximumNumberOfLobbyMembers)
		{
			// Both checks run before any property changes, so a rejected call leaves the session
			// as it was.
			if (this.IsOpened || this.IsOpening)
			{
				throw new InvalidOperationException("The session is already opened.");
			}

			// For example, 0 throws.
			if (maximumNumberOfLobbyMembers < 1)
			{
				throw new ArgumentOutOfRangeException("maximumNumberOfLobbyMembers");
			}

			this.SessionMode = sessionMode;
			this.MaximumNumberOfLobbyMembers = maximumNumberOfLobbyMembers;
			// Set before Opening is raised, so handlers of Opening already see the host flag.
			this.IsHosting = true;
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opening, this));
			if (!Session.IsSteamNeeded(sessionMode))
			{
				// Uses the Steam user when one is available, so local member data is keyed the
				// same way as online; otherwise it uses Zero.
				this.SteamIDUser = (SteamAPI.IsSteamRunning && SteamAPI.SteamUser != null) ? SteamAPI.SteamUser.SteamID : SteamID.Zero;
				// Runs synchronously, so Opened is raised before Open returns.
				this.OnOpened(SteamID.Zero);
				return;
			}

			// On failure IsOpening never becomes true, and OpenFailed follows the Opening event.
			string error = this.BindSteam();
			if (error != null)
			{
				this.OnOpenFailed(error);
				return;
			}

			// Must be set before the request, because the lobby callbacks ignore anything that
			// arrives while IsOpening is false.
			this.IsOpening = true;
			// The session opens only when the lobby enter callback arrives; the created callback
			// handles only failure.
			this.steamMatchMakingService.CreateLobby(sessionMode, maximumNumberOfLobbyMembers);
		}

		/// <summary>
		/// Joins the Steam lobby of another host.
		/// </summary>
		public virtual void Join(SessionMode sessionMode, SteamID steamIDLobby)
		{
			if (this.IsOpened || this.IsOpening)
			{
				throw new InvalidOperationException("The session is already opened.");
			}

			this.SessionMode = sessionMode;
			// A joiner starts as a guest. RefreshLobbyMembers changes IsHosting only once the
			// session is open, and reports ownership taken later through LobbyOwnerChange.
			this.IsHosting = false;
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opening, this));
			// Join binds Steam whatever the mode, so a local mode fails here when Steam is not
			// running.
			string error = this.BindSteam();
			if (error != null)
			{
				this.OnOpenFailed(error);
				return;
			}

			this.IsOpening = true;
			this.steamMatchMakingService.JoinLobby(steamIDLobby);
		}

		public virtual void Close()
		{
			if (!this.IsOpened && !this.IsOpening)
			{
				return;
			}

			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Closing, this));
			if (this.steamMatchMakingService != null)
			{
				// LeaveLobby is called only once a valid lobby id is known. Closing while still
				// opening just unbinds.
				if (this.SteamIDLobby != null && this.SteamIDLobby.IsValid)
				{
					this.steamMatchMakingService.LeaveLobby(this.SteamIDLobby);
				}

				this.UnbindSteam();
			}

			this.FiniteStateMachine.Abort();
			this.FiniteStateMachine.Clear();
			this.IsOpened = false;
			this.IsOpening = false;
			this.SteamIDLobby = SteamID.Zero;
			// All gathered data is dropped, so a reopened session starts empty with Time at 0.
			this.lobbyData.Clear();
			this.lobbyMemberData.Clear();
			this.lobbyMembers.Clear();
			this.stopwatch.Reset();
			// Raised after every field is reset, so handlers see a fully closed session.
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Closed, this));
		}

		public object GetLobbyData(StaticString key)
		{
			object data;
			if (this.lobbyData.TryGetValue(key, out data))
			{
				return data;
			}

			// Null is returned both for a missing key and for a value stored as null.
			return null;
		}

		/// <summary>
		/// The lobby value converted to T, or defaultValue when the key is not set or does not
		/// convert.
		/// </summary>
		public T GetLobbyData<T>(StaticString key, T defaultValue = default(T))
		{
			object data;
			if (!this.lobbyData.TryGetValue(key, out data))
			{
				return defaultValue;
			}

			return Session.ConvertData<T>(data, defaultValue);
		}

		/// <summary>
		/// Sets a lobby value and raises LobbyDataChange when it changes. Only the host sets lobby
		/// data; with replicate, a Steam lobby's members receive the value as text.
		/// </summary>
		public void SetLobbyData(StaticString key, object data, bool replicate = true)
		{
			// The key is checked before the host check, so a guest passing an empty key still gets
			// the exception.
			if (StaticString.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException("key");
			}

			// A guest's call is only logged. Guests receive values through the lobby data update
			// handler instead.
			if (!this.IsHosting)
			{
				Diagnostics.LogWarning("Only the host of the session can set the lobby data (key: '{0}').", key);
				return;
			}

			object current;
			// An equal value means no Steam write and no event. Equals compares boxed values, so
			// setting 3 after 3 is skipped, but setting 3 after "3" is not.
			if (this.lobbyData.TryGetValue(key, out current) && object.Equals(current, data))
			{
				return;
			}

			// The value is stored locally even when replicate is false, and the change event below
			// fires in both cases.
			this.lobbyData[key] = data;
			if (replicate && this.steamMatchMakingService != null && this.SteamIDLobby != null && this.SteamIDLobby.IsValid)
			{
				// Steam holds text only. ToText uses the invariant culture, so 1.5 is sent as
				// "1.5".
				this.steamMatchMakingService.SetLobbyData(this.SteamIDLobby, key, Session.ToText(data));
			}

			this.OnLobbyDataChange(new LobbyDataChangeEventArgs(key, data));
		}

		public SteamID[] GetLobbyMembers()
		{
			// Returns a copy, so later refreshes of the list do not change an array already handed
			// out.
			return this.lobbyMembers.ToArray();
		}

		public T GetLobbyMemberData<T>(SteamID steamIDMember, StaticString key, T defaultValue)
		{
			Dictionary<StaticString, object> memberData;
			object data;
			// A null id, an unknown member or a missing key all give defaultValue.
			if (steamIDMember == null || !this.lobbyMemberData.TryGetValue((ulong)steamIDMember, out memberData) || !memberData.TryGetValue(key, out data))
			{
				return defaultValue;
			}

			return Session.ConvertData<T>(data, defaultValue);
		}

		/// <summary>
		/// One value for each lobby member, in the order of GetLobbyMembers.
		/// </summary>
		public T[] GetLobbyMemberDataOfEveryone<T>(StaticString key, T defaultValue)
		{
			// The length is the member count at the time of the call; with no members the result
			// is empty.
			T[] values = new T[this.lobbyMembers.Count];
			for (int index = 0; index < values.Length; index++)
			{
				values[index] = this.GetLobbyMemberData<T>(this.lobbyMembers[index], key, defaultValue);
			}

			return values;
		}

		/// <summary>
		/// Sets a value of the local member.
		/// </summary>
		public void SetLobbyMemberData(StaticString key, object data)
		{
			if (StaticString.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException("key");
			}

			// The entry for the local user, keyed by SteamIDUser, which is Zero before Open.
			// Unlike SetLobbyData, this is not limited to the host.
			Dictionary<StaticString, object> memberData = this.GetOrCreateMemberData(this.SteamIDUser);
			object current;
			if (memberData.TryGetValue(key, out current) && object.Equals(current, data))
			{
				return;
			}

			memberData[key] = data;
			if (this.steamMatchMakingService != null && this.SteamIDLobby != null && this.SteamIDLobby.IsValid)
			{
				this.steamMatchMakingService.SetLobbyMemberData(this.SteamIDLobby, key, Session.ToText(data));
			}

			// The event carries only the member id, not the key, just as it does for remote
			// changes in the lobby data update handler.
			this.OnLobbyMemberDataChange(new LobbyMemberDataChangeEventArgs(this.SteamIDUser));
		}

		/// <summary>
		/// Shows a chat line to the local player only.
		/// </summary>
		public void SendLocalChatMessage(string message)
		{
			// Goes straight to the event and never through Steam.
			this.OnLobbyChatMessage(new LobbyChatMessageEventArgs(message, this.SteamIDUser));
		}

		/// <summary>
		/// Sends a chat line to every member of the lobby; without a Steam lobby it is shown
		/// locally.
		/// </summary>
		public void SendChatMessage(string message)
		{
			// Without a valid lobby (a local session, or one still opening), the line is shown
			// locally instead.
			if (this.steamMatchMakingService != null && this.SteamIDLobby != null && this.SteamIDLobby.IsValid)
			{
				this.steamMatchMakingService.SendLobbyChatMessage(this.SteamIDLobby, message);
				return;
			}

			this.SendLocalChatMessage(message);
		}

		public void PostStateChange(Type type, params object[] parameters)
		{
			this.FiniteStateMachine.PostStateChange(type, parameters);
		}

		public virtual void Update()
		{
			// Nothing in this class calls Update, so the session's owner must drive the state
			// machine.
			this.FiniteStateMachine.Update();
		}

		protected virtual void Dispose(bool disposing)
		{
			// A second Dispose does nothing.
			if (this.IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				// The order is Terminating, then Closing and Closed from Close if the session was
				// open, then Destroy.
				this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Terminating, this));
				this.Close();
				this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Destroy, this));
			}

			// Set on the finalizer path as well.
			this.IsDisposed = true;
		}

		protected virtual void OnLobbyChatMessage(LobbyChatMessageEventArgs e)
		{
			if (this.LobbyChatMessage != null)
			{
				this.LobbyChatMessage(this, e);
			}
		}

		protected virtual void OnLobbyChatUpdate(LobbyChatUpdateEventArgs e)
		{
			if (this.LobbyChatUpdate != null)
			{
				this.LobbyChatUpdate(this, e);
			}
		}

		protected virtual void OnLobbyDataChange(LobbyDataChangeEventArgs e)
		{
			if (this.LobbyDataChange != null)
			{
				this.LobbyDataChange(this, e);
			}
		}

		protected virtual void OnLobbyMemberDataChange(LobbyMemberDataChangeEventArgs e)
		{
			if (this.LobbyMemberDataChange != null)
			{
				this.LobbyMemberDataChange(this, e);
			}
		}

		protected virtual void OnLobbyOwnerChange(LobbyOwnerChangeEventArgs e)
		{
			if (this.LobbyOwnerChange != null)
			{
				this.LobbyOwnerChange(this, e);
			}
		}

		/// <summary>
		/// Called once the session is opened, with the lobby joined or created (Zero without
		/// Steam).
		/// </summary>
		protected virtual void OnOpened(SteamID steamIDLobby)
		{
			this.IsOpening = false;
			this.IsOpened = true;
			// A null id is stored as Zero; local modes pass Zero.
			this.SteamIDLobby = steamIDLobby ?? SteamID.Zero;
			ITimeSynchronizationService timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
			if (timeSynchronizationService != null)
			{
				// The optional time service is reset and told whether this side hosts.
				timeSynchronizationService.Reset(this.IsHosting);
			}

			// Compares ulong ids. This adds the local user as the only member of a local session,
			// or if Steam's list left it out.
			if (!this.lobbyMembers.Exists(member => (ulong)member == (ulong)this.SteamIDUser))
			{
				this.lobbyMembers.Add(this.SteamIDUser);
			}

			// Reset before Start restarts Time at 0.
			this.stopwatch.Reset();
			this.stopwatch.Start();
			if (this.LobbyEnter != null)
			{
				// LobbyEnter is raised just before Opened.
				this.LobbyEnter(this, new LobbyEnterEventArgs(this.SteamIDLobby));
			}

			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opened, this));
		}

		protected virtual void OnOpenFailed(string reason)
		{
			Diagnostics.LogError("The session cannot be opened: {0}", reason);
			this.IsOpening = false;
			this.IsOpened = false;
			// Unbinding lets a later Open or Join bind again without doubled handlers.
			this.UnbindSteam();
			this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.OpenFailed, this, reason));
		}

		protected virtual void OnSessionChange(SessionChangeEventArgs e)
		{
			if (this.SessionChange != null)
			{
				this.SessionChange(this, e);
			}
		}

		private static T ConvertData<T>(object data, T defaultValue)
		{
			if (data == null)
			{
				return defaultValue;
			}

			// A value stored with the asked type comes back unchanged, so a bool set as a bool
			// reads back without parsing.
			if (data is T)
			{
				return (T)data;
			}

			Type type = typeof(T);
			// Any other value goes through text. For example, 42 read as a string gives "42", text
			// "true" read as a bool gives true, and "hotseat" parses to SessionMode.Hotseat
			// because enum parsing ignores case.
			string text = Session.ToText(data);
			try
			{
				if (type == typeof(string))
				{
					return (T)(object)text;
				}

				if (type == typeof(StaticString))
				{
					return (T)(object)new StaticString(text);
				}

				if (type.IsEnum)
				{
					return (T)Enum.Parse(type, text, true);
				}

				// IConvertible covers the primitive types; any other type falls through to
				// defaultValue.
				if (typeof(IConvertible).IsAssignableFrom(type))
				{
					return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				}
			}
			catch (FormatException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (InvalidCastException)
			{
			}
			catch (OverflowException)
			{
			}

			// Reached for unsupported types and caught parse failures. For example, "abc" read as
			// an int, or "300" read as a byte, gives defaultValue.
			return defaultValue;
		}

		private static string ToText(object data)
		{
			if (data == null)
			{
				// A null value replicates as an empty string.
				return string.Empty;
			}

			IFormattable formattable = data as IFormattable;
			if (formattable != null)
			{
				// The invariant culture makes numbers read back the same on every machine, so 0.5
				// becomes "0.5", never "0,5".
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}

			return data.ToString();
		}

		/// <summary>
		/// Returns the reason the Steam lobby cannot be used, or null.
		/// </summary>
		private string BindSteam()
		{
			// Checked first, so nothing is subscribed when Steam is not running.
			if (!SteamAPI.IsSteamRunning)
			{
				return string.Format("a {0} session needs Steam, and Steam is not running.", this.SessionMode);
			}

			this.steamMatchMakingService = Services.GetService<ISteamMatchMakingService>();
			if (this.steamMatchMakingService == null)
			{
				return "the Steam matchmaking service is missing.";
			}

			// Overwrites the user id set by a local Open, so member data keys follow the Steam
			// user.
			this.SteamIDUser = SteamAPI.SteamUser.SteamID;
			// Each subscription here is removed by UnbindSteam, which both Close and OnOpenFailed
			// call.
			this.steamMatchMakingService.SteamLobbyEnter += this.SteamMatchMakingService_SteamLobbyEnter;
			this.steamMatchMakingService.SteamLobbyCreated += this.SteamMatchMakingService_SteamLobbyCreated;
			this.steamMatchMakingService.SteamLobbyDataUpdate += this.SteamMatchMakingService_SteamLobbyDataUpdate;
			this.steamMatchMakingService.SteamLobbyChatUpdate += this.SteamMatchMakingService_SteamLobbyChatUpdate;
			this.steamMatchMakingService.SteamLobbyChatMsg += this.SteamMatchMakingService_SteamLobbyChatMsg;
			return null;
		}

		private void UnbindSteam()
		{
			if (this.steamMatchMakingService == null)
			{
				return;
			}

			this.steamMatchMakingService.SteamLobbyEnter -= this.SteamMatchMakingService_SteamLobbyEnter;
			this.steamMatchMakingService.SteamLobbyCreated -= this.SteamMatchMakingService_SteamLobbyCreated;
			this.steamMatchMakingService.SteamLobbyDataUpdate -= this.SteamMatchMakingService_SteamLobbyDataUpdate;
			this.steamMatchMakingService.SteamLobbyChatUpdate -= this.SteamMatchMakingService_SteamLobbyChatUpdate;
			this.steamMatchMakingService.SteamLobbyChatMsg -= this.SteamMatchMakingService_SteamLobbyChatMsg;
			// Clearing the field stops a later Close from unsubscribing a second time.
			this.steamMatchMakingService = null;
		}

		private Dictionary<StaticString, object> GetOrCreateMemberData(SteamID steamIDMember)
		{
			Dictionary<StaticString, object> memberData;
			// A null id is stored under key 0.
			ulong key = steamIDMember == null ? 0UL : (ulong)steamIDMember;
			if (!this.lobbyMemberData.TryGetValue(key, out memberData))
			{
				memberData = new Dictionary<StaticString, object>();
				this.lobbyMemberData.Add(key, memberData);
			}

			return memberData;
		}

		private bool IsThisLobby(SteamID steamIDLobby)
		{
			// Compares ulong values; either id being null gives false.
			return steamIDLobby != null && this.SteamIDLobby != null && (ulong)steamIDLobby == (ulong)this.SteamIDLobby;
		}

		private void SteamMatchMakingService_SteamLobbyCreated(object sender, SteamLobbyCreatedEventArgs e)
		{
			// Results that arrive while this session is not opening are ignored.
			if (!this.IsOpening)
			{
				return;
			}

			SteamID steamIDLobby = this.steamMatchMakingService.GetCreatedLobby(e);
			if (steamIDLobby == null || !steamIDLobby.IsValid)
			{
				// On success nothing happens here; the session waits for the enter callback.
				this.OnOpenFailed("Steam failed to create the lobby.");
			}
		}

		private void SteamMatchMakingService_SteamLobbyEnter(object sender, SteamLobbyEnterEventArgs e)
		{
			if (!this.IsOpening)
			{
				return;
			}

			SteamID steamIDLobby = this.steamMatchMakingService.GetEnteredLobby(e);
			if (steamIDLobby == null || !steamIDLobby.IsValid)
			{
				this.OnOpenFailed("Steam failed to enter the lobby.");
				return;
			}

			// Set before RefreshLobbyMembers, which queries Steam with this id.
			this.SteamIDLobby = steamIDLobby;
			this.RefreshLobbyMembers();
			// Refresh runs while IsOpened is still false, so the IsHosting value set by Open or
			// Join is kept and no owner change fires while opening.
			this.OnOpened(steamIDLobby);
		}

		private void SteamMatchMakingService_SteamLobbyDataUpdate(object sender, SteamLobbyDataUpdateEventArgs e)
		{
			SteamID steamIDLobby;
			SteamID steamIDMember;
			this.steamMatchMakingService.GetDataUpdate(e, out steamIDLobby, out steamIDMember);
			if (!this.IsThisLobby(steamIDLobby))
			{
				return;
			}

			// A member id other than the lobby id means one member's data changed. Only the event
			// is raised; lobbyMemberData is not updated here.
			if (steamIDMember != null && (ulong)steamIDMember != (ulong)steamIDLobby)
			{
				this.OnLobbyMemberDataChange(new LobbyMemberDataChangeEventArgs(steamIDMember));
				return;
			}

			// The host keeps its own values; the other members read the lobby's text values back.
			if (!this.IsHosting)
			{
				foreach (KeyValuePair<string, string> pair in this.steamMatchMakingService.GetLobbyData(steamIDLobby))
				{
					object current;
					StaticString key = new StaticString(pair.Key);
					// Compares as text. For example, a held "3" against Steam's "3" is unchanged
					// and raises no event. Only keys that Steam lists are looked at.
					if (!this.lobbyData.TryGetValue(key, out current) || Session.ToText(current) != pair.Value)
					{
						this.lobbyData[key] = pair.Value;
						this.OnLobbyDataChange(new LobbyDataChangeEventArgs(key, pair.Value));
					}
				}
			}
		}

		private void SteamMatchMakingService_SteamLobbyChatUpdate(object sender, SteamLobbyChatUpdateEventArgs e)
		{
			SteamID steamIDLobby;
			SteamID steamIDUserChanged;
			SteamID steamIDMakingChange;
			LobbyChatUpdateStateChange stateChange;
			this.steamMatchMakingService.GetChatUpdate(e, out steamIDLobby, out steamIDUserChanged, out steamIDMakingChange, out stateChange);
			if (!this.IsThisLobby(steamIDLobby))
			{
				return;
			}

			// Members are re-read before the event, so handlers see the new list.
			this.RefreshLobbyMembers();
			this.OnLobbyChatUpdate(new LobbyChatUpdateEventArgs(steamIDLobby, steamIDUserChanged, steamIDMakingChange, stateChange));
		}

		private void SteamMatchMakingService_SteamLobbyChatMsg(object sender, SteamLobbyChatMsgEventArgs e)
		{
			SteamID steamIDUser;
			string message = this.steamMatchMakingService.GetChatMessage(e, this.SteamIDLobby, out steamIDUser);
			// A null message raises no event.
			if (message != null)
			{
				this.OnLobbyChatMessage(new LobbyChatMessageEventArgs(message, steamIDUser));
			}
		}

		private void RefreshLobbyMembers()
		{
			// The list is replaced by Steam's list, in Steam's order.
			this.lobbyMembers.Clear();
			this.lobbyMembers.AddRange(this.steamMatchMakingService.GetLobbyMembers(this.SteamIDLobby));
			SteamID owner = this.steamMatchMakingService.GetLobbyOwner(this.SteamIDLobby);
			bool isHosting = owner != null && (ulong)owner == (ulong)this.SteamIDUser;
			// Ownership changes are reported only once the session is open. If the host leaves and
			// Steam makes this user the owner, IsHosting becomes true, LobbyOwnerChange is raised,
			// and from then on SetLobbyData takes effect here.
			if (isHosting != this.IsHosting && this.IsOpened)
			{
				this.IsHosting = isHosting;
				this.OnLobbyOwnerChange(new LobbyOwnerChangeEventArgs(this.SteamIDLobby, owner));
			}
		}
	}
}
