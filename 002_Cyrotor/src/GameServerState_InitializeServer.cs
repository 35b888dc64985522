/*
 * Brings up the Steam game server before a game is launched. In a single-player session, Begin
 * goes straight to GameServerState_LaunchGame; otherwise it calls InitializeServer, which
 * subscribes to the Steam server events, initializes SteamGameServer and logs on anonymously. When
 * the connected event arrives, its handler links the session lobby to the server's Steam ID and
 * sets connected. Run then posts the change to the launch state. The bond flag records the
 * subscription, so End removes the handlers only after they were added.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class GameServerState_InitializeServer : GameServerState
{
    /// <summary>
    /// Source of the server connect, failure and disconnect events; it is assigned only on the
    /// multiplayer path.
    /// </summary>
    private ISteamServerService serversService;

    private SteamGameServer steamGameServer;

    /// <summary>
    /// Set by Begin in single-player or by the connected handler; Run polls it on each call to
    /// decide when to move on.
    /// </summary>
    private bool connected;

    /// <summary>
    /// True while the three handlers are attached to serversService; End checks it because
    /// serversService stays null in single-player.
    /// </summary>
    private bool bond;

    public GameServerState_InitializeServer(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("GameServerState_InitializeServer.");
        this.connected = false;
        bool isSinglePlayer = this.GameServer.Session.SessionMode == SessionMode.Single;
        if (isSinglePlayer)
        {
            this.GameServer.OnSteamGameServerCreated();
            this.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
            this.connected = true;
        }
        else
        {
            this.InitializeServer();
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);
        if (this.bond)
        {
            this.serversService.ServerSteamServersConnected -= this.ISteamServerService_SteamServersConnected;
            this.serversService.ServerSteamServerConnectFailure -= this.ISteamServerService_SteamServerConnectFailure;
            this.serversService.ServerSteamServersDisconnected -= this.ISteamServerService_SteamServersDisconnected;
            this.bond = false;
        }
    }

    public override void Run()
    {
        base.Run();
        bool isConnected = this.connected;
        if (isConnected)
        {
            Diagnostics.Log("----- READY TO LAUNCH -----");
            this.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
        }
    }

    private void InitializeServer()
    {
        // A server left from an earlier session is disconnected through GameServer before a new
        // one is initialized.
        bool isServerAlreadyRunning = SteamAPI.SteamGameServer != null;
        if (isServerAlreadyRunning)
        {
            this.GameServer.Disconnect();
        }
        this.serversService = Services.GetService<ISteamServerService>();
        // The handlers are attached before Init and LogOnAnonymous, so they are in place before
        // the logon that raises the connection events.
        this.serversService.ServerSteamServersConnected += this.ISteamServerService_SteamServersConnected;
        this.serversService.ServerSteamServerConnectFailure += this.ISteamServerService_SteamServerConnectFailure;
        this.serversService.ServerSteamServersDisconnected += this.ISteamServerService_SteamServersDisconnected;
        this.bond = true;
        EServerMode serverMode = EServerMode.eServerModeAuthenticationAndSecure;
        // On failure the server is shut down and connected is never set, so nothing in this class
        // moves the state on.
        bool initFailed = !SteamGameServer.Init(0u, Runtime.SteamPort, Runtime.GamePort, Runtime.QueryPort, serverMode, Runtime.Version);
        if (initFailed)
        {
            Diagnostics.LogError("SteamGameServer Initialization Failed.");
            SteamGameServer.Shutdown();
        }
        else
        {
            this.steamGameServer = SteamAPI.SteamGameServer;
            Diagnostics.Assert(this.steamGameServer != null);
            Diagnostics.Log("SteamGameServer Initialized.");
            this.steamGameServer.SetProduct(global::Cyrotor.Unity.Framework.Application.Name);
            this.steamGameServer.SetModDir(Runtime.ModDir);
            // Heartbeats are enabled only when the GameServer is public.
            this.steamGameServer.EnableHeartbeats(this.GameServer.IsPublic);
            this.steamGameServer.LogOnAnonymous();
        }
    }

    private void ISteamServerService_SteamServersConnected(object sender, SteamServersConnectedEventArgs e)
    {
        Diagnostics.Assert(this.steamGameServer.SteamID.IsValid);
        Diagnostics.Log("----- Serveur Connected -----");
        ISteamMatchMakingService service = Services.GetService<ISteamMatchMakingService>();
        // IP and port are passed as zero, so the lobby refers to the game server only by its Steam
        // ID.
        service.SteamMatchMaking.SetLobbyGameServer(this.GameServer.Session.SteamIDLobby, 0u, 0, this.steamGameServer.SteamID);
        this.GameServer.OnSteamGameServerCreated();
        this.connected = true;
    }

    private void ISteamServerService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
    {
        // A connect failure is only logged; connected stays false and Run keeps waiting.
        Diagnostics.LogError("----- Server Connect Failure {0} -----", new object[]
        {
            e.Message.m_eResult
        });
    }

    private void ISteamServerService_SteamServersDisconnected(object sender, SteamServersDisconnectedEventArgs e)
    {
        Diagnostics.LogWarning("----- Server Disconnected {0} -----", new object[]
        {
            e.Message.m_eResult
        });
    }
}
