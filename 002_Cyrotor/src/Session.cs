using System.Globalization;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;

/// <summary>
/// The game's session: the framework's lobby with the game's lobby states, the local player's
/// ready flag and the game server and client it launches. A session played on one computer
/// (Single, SinglePlayer) launches its game as soon as it is opened; Hotseat and the lobby modes
/// wait in the lobby states until the players are ready.
/// </summary>
public class Session : Cyrotor.Unity.Session.Session, IGameServerLauncher, IGameClientLauncher
{
	/// <summary>
	/// The id of the local game server's message box in a session played without Steam: a valid id
	/// (account 1 of the public universe, a game server's account type), as the client sends only
	/// to a valid server id.
	/// </summary>
	public static readonly SteamID LocalGameServerSteamID = new SteamID((1UL << 56) | (3UL << 52) | 1UL);

	/// <summary>
	/// The lobby data key under which a player tells the server the state of its game's
	/// synchronization (a SynchronizationState's name: Rematch when it asks to play again).
	/// </summary>
	public static readonly StaticString LobbyKey_GameSyncState = new StaticString("GameSyncState");

	private bool localPlayerReady;

	public Session()
	{
		this.FiniteStateMachine.RegisterInitialState(new SessionState_Opening(this));
		this.FiniteStateMachine.RegisterState(new SessionState_Opened(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndReady(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndCounting(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndLaunching(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenedAndLaunched(this));
		this.FiniteStateMachine.RegisterState(new SessionState_OpenAndWait(this));
		this.FiniteStateMachine.RegisterState(new SessionState_Synchronizing(this));
		this.FiniteStateMachine.RegisterState(new SessionState_ClientConnecting(this));
		this.FiniteStateMachine.RegisterState(new SessionState_ClientConnected(this));
		this.FiniteStateMachine.RegisterState(new SessionState_ClientDisconnected(this));
	}

	public delegate void OnLocalPlayerReadyEventHandler(bool ready);

	/// <summary>
	/// Raised when the local player's ready flag changes.
	/// </summary>
	public event OnLocalPlayerReadyEventHandler OnLocalPlayerReady;

	/// <summary>
	/// The session time every player shares: the synchronized clock when there is one, else the
	/// current session's own time (0 without a session).
	/// </summary>
	public static new double Time
	{
		get
		{
			ITimeSynchronizationService timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
			if (timeSynchronizationService != null)
			{
				return timeSynchronizationService.Time;
			}

			ISessionService sessionService = Services.GetService<ISessionService>();
			if (sessionService != null && sessionService.Session != null)
			{
				return sessionService.Session.Time;
			}

			return 0.0;
		}
	}

	public IGameClient GameClient { get; private set; }

	public IGameServer GameServer { get; private set; }

	/// <summary>
	/// Whether the local player is ready to launch; setting a new value raises OnLocalPlayerReady.
	/// </summary>
	public bool LocalPlayerReady
	{
		get
		{
			return this.localPlayerReady;
		}

		set
		{
			if (this.localPlayerReady == value)
			{
				return;
			}

			this.localPlayerReady = value;
			if (this.OnLocalPlayerReady != null)
			{
				this.OnLocalPlayerReady(value);
			}
		}
	}

	/// <summary>
	/// Set when the client leaves a game that the session should go back to the lobby of.
	/// </summary>
	public bool ReturnToLobby { get; set; }

	void IGameServerLauncher.Launch()
	{
		if (this.GameServer != null)
		{
			this.GameServer.Dispose();
		}

		if (!Cyrotor.Unity.Session.Session.IsSteamNeeded(this.SessionMode))
		{
			this.SteamIDServer = Session.LocalGameServerSteamID;
		}

		this.GameServer = new GameServer(this);
	}

	void IGameClientLauncher.Launch()
	{
		if (this.GameClient != null)
		{
			this.GameClient.Dispose();
		}

		this.GameClient = new GameClient(this);
	}

	IGameClient IGameClientLauncher.GameClient
	{
		get
		{
			return this.GameClient;
		}
	}

	IGameServer IGameServerLauncher.GameServer
	{
		get
		{
			return this.GameServer;
		}
	}

	/// <summary>
	/// Runs the lobby states, then the server before the client, so that the client reads what the
	/// server sent in the same frame.
	/// </summary>
	public override void Update()
	{
		base.Update();
		GameServer gameServer = this.GameServer as GameServer;
		if (gameServer != null)
		{
			gameServer.Update();
		}

		GameClient gameClient = this.GameClient as GameClient;
		if (gameClient != null)
		{
			gameClient.Update();
		}
	}

	public override void Close()
	{
		this.ReleaseGameInterfaces();
		base.Close();
		this.localPlayerReady = false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.ReleaseGameInterfaces();
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// A session played on one computer is ready at once and launches its game; the others wait in
	/// the lobby.
	/// </summary>
	protected override void OnOpened(SteamID steamIDLobby)
	{
		base.OnOpened(steamIDLobby);
		switch (this.SessionMode)
		{
		case SessionMode.Single:
		case SessionMode.SinglePlayer:
			this.localPlayerReady = true;
			if (this.IsHosting)
			{
				this.SetLobbyData("_Ready", new Session.LobbyReadyState(true, Session.Time), true);
			}

			this.PostStateChange(typeof(SessionState_OpenedAndLaunching), new object[0]);
			break;
		default:
			this.PostStateChange(typeof(SessionState_Opened), new object[0]);
			break;
		}
	}

	private void ReleaseGameInterfaces()
	{
		if (this.GameClient != null)
		{
			this.GameClient.Dispose();
			this.GameClient = null;
		}

		if (this.GameServer != null)
		{
			this.GameServer.Dispose();
			this.GameServer = null;
		}
	}

	/// <summary>
	/// The lobby's launch countdown, kept in the lobby data under "_Ready" and sent to the members
	/// as text: "ready;launchTime".
	/// </summary>
	public class LobbyReadyState
	{
		public LobbyReadyState(bool isReady, double launchTime)
		{
			this.IsReady = isReady;
			this.LaunchTime = launchTime;
		}

		public bool IsReady { get; private set; }

		/// <summary>
		/// The session time at which the game launches.
		/// </summary>
		public double LaunchTime { get; private set; }

		/// <summary>
		/// Reads the text form; missing or unreadable text is a state that is not ready.
		/// </summary>
		public static Session.LobbyReadyState Parse(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				string[] parts = text.Split(';');
				bool isReady;
				double launchTime;
				if (parts.Length == 2 && bool.TryParse(parts[0], out isReady) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out launchTime))
				{
					return new Session.LobbyReadyState(isReady, launchTime);
				}

				Diagnostics.LogWarning("Invalid lobby ready state '{0}'.", text);
			}

			return new Session.LobbyReadyState(false, -1.0);
		}

		public override bool Equals(object obj)
		{
			Session.LobbyReadyState other = obj as Session.LobbyReadyState;
			return other != null && other.IsReady == this.IsReady && other.LaunchTime == this.LaunchTime;
		}

		public override int GetHashCode()
		{
			return this.IsReady.GetHashCode() ^ this.LaunchTime.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0};{1:R}", this.IsReady, this.LaunchTime);
		}
	}
}
