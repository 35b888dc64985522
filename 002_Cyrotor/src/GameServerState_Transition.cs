/*
 * Handles the pause while clients that joined a game in progress catch up. Begin announces each
 * connection flagged PendingConnection in chat and sets the lobby entry _PlayerIsTransition. Run
 * answers game download requests and, once CheckClientsSync passes, posts
 * GameServerState_Turn_CheckForGameEndingConditions and clears that entry. End passes each
 * still-pending client to ProcessPendingConnection. That method switches the client's empire to
 * human control, broadcasts the update and clears the pending flag.
 */
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerState_Transition : GameServerState
{
    public GameServerState_Transition(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        bool anyPendingConnection = false;
        foreach (KeyValuePair<ulong, GameClientConnection> keyValuePair in this.GameServer.GameClientConnections)
        {
            // A non-zero result of the AND with PendingConnection means the flag is set.
            bool isPending = (keyValuePair.Value.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) > GameClientConnectionFlags.None;
            if (isPending)
            {
                string playerName = string.Empty;
                bool isSteamRunning = SteamAPI.IsSteamRunning;
                if (isSteamRunning)
                {
                    // Without Steam running, the player name stays empty in the chat text.
                    playerName = SteamAPI.SteamFriends.GetFriendPersonaName(keyValuePair.Value.SteamIDRemote);
                }
                string chatText = AgeLocalizer.Instance.LocalizeString("%PlayerInTransition").Replace("$Name", playerName);
                Message chatMessage = new GameServerChatMessage(ChatMessageType.System, global::Session.Time, this.GameServer.SteamIDUser, null, chatText);
                this.GameServer.SendMessageToClients(ref chatMessage);
                anyPendingConnection = true;
            }
        }
        if (anyPendingConnection)
        {
            // Set once however many clients are pending, and only when at least one is.
            this.GameServer.Session.SetLobbyData("_PlayerIsTransition", true, true);
        }
    }

    public override void End(bool abort)
    {
        // Runs on abort as well, since abort is not checked before pending connections are
        // processed.
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            bool isPending = (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) > GameClientConnectionFlags.None;
            if (isPending)
            {
                this.ProcessPendingConnection(gameClientConnection);
            }
        }
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();
        this.RespondToDownloadGameRequests();
        bool clientsSynced = this.CheckClientsSync();
        if (clientsSynced)
        {
            Cyrotor.Diagnostics.Log("[Net] Transition is synced.");
            this.GameServer.PostStateChange(typeof(GameServerState_Turn_CheckForGameEndingConditions), new object[]
            {
                true
            });
            // Cleared on the same Run call that finds the transition synced, undoing the entry set
            // in Begin.
            this.GameServer.Session.SetLobbyData("_PlayerIsTransition", false, true);
        }
    }

    /// <summary>
    /// Returns false while any client blocks: either one that is still ConnectedToServer without
    /// being authenticated, or one that is authenticated but whose state name starts with neither
    /// GameClientState_Turn_Dump_Finished nor GameClientState_GameLaunchedAndReady. Connections in
    /// other unauthenticated states are ignored, and an empty connection list yields true.
    /// </summary>
    private bool CheckClientsSync()
    {
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            if (gameClientConnection.GameClientConnectionState != GameClientConnectionState.AuthenticatedToServer)
            {
                if (gameClientConnection.GameClientConnectionState == GameClientConnectionState.ConnectedToServer)
                {
                    return false;
                }
            }
            else
            {
                bool dumpFinished = gameClientConnection.GameClientState.StartsWith("GameClientState_Turn_Dump_Finished");
                if (!dumpFinished)
                {
                    bool launchedAndReady = gameClientConnection.GameClientState.StartsWith("GameClientState_GameLaunchedAndReady");
                    if (!launchedAndReady)
                    {
                        // This point is reached only when the state is not GameLaunchedAndReady,
                        // so the non-pending and pending paths both return false.
                        bool isPending = (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) > GameClientConnectionFlags.None;
                        if (!isPending)
                        {
                            return false;
                        }
                        bool notLaunchedAndReady = !gameClientConnection.GameClientState.StartsWith("GameClientState_GameLaunchedAndReady");
                        if (notLaunchedAndReady)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    private void ProcessPendingConnection(GameClientConnection gameClientConnection)
    {
        IPlayerRepositoryService service = this.GameServer.Game.GetService<IPlayerRepositoryService>();
        Cyrotor.Diagnostics.Assert(service != null);
        // Scans lobby keys Empire0, Empire1 and so on until one is null or empty; the lobby index
        // is also used as the index into Game.Empires.
        int empireIndex = 0;
        for (;;)
        {
            string lobbyKey = string.Format("Empire{0}", empireIndex);
            string empireDescriptor = this.GameServer.Session.GetLobbyData<string>(lobbyKey, null);
            if (string.IsNullOrEmpty(empireDescriptor))
            {
                break;
            }
            // Matching tests whether the client's Steam ID appears as a substring of the
            // descriptor; the first matching slot is used and ends the loop.
            bool isClientEmpire = empireDescriptor.Contains(gameClientConnection.SteamIDRemote.ToString());
            if (isClientEmpire)
            {
                MajorEmpire majorEmpire = this.GameServer.Game.Empires[empireIndex] as MajorEmpire;
                Cyrotor.Diagnostics.Assert(majorEmpire != null);
                string playerName = string.Empty;
                bool isSteamRunning = SteamAPI.IsSteamRunning;
                if (isSteamRunning)
                {
                    playerName = SteamAPI.SteamFriends.GetFriendPersonaName(gameClientConnection.SteamIDRemote);
                }
                // AI control is switched off first; the scheduler's state is changed only when the
                // scheduler already tracks this empire.
                majorEmpire.IsControlledByAI = false;
                AIPlayer.PlayerState playerState;
                if (this.GameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState))
                {
                    Cyrotor.Diagnostics.Log("[GameServer][Net] Changing ai state of empire (index: {0}, from: '{1}', to: '{2}').", new object[]
                    {
                        majorEmpire.Index,
                        playerState,
                        AIPlayer.PlayerState.EmpireControlledByHuman
                    });
                    this.GameServer.AIScheduler.ChangeMajorEmpireAIState(majorEmpire, AIPlayer.PlayerState.EmpireControlledByHuman);
                }
                GameServerPlayerUpdateMessage gameServerPlayerUpdateMessage = new GameServerPlayerUpdateMessage(gameClientConnection.SteamIDRemote, GameServerPlayerUpdateMessage.PlayerAction.Transition);
                gameServerPlayerUpdateMessage.EmpireIndex = majorEmpire.Index;
                gameServerPlayerUpdateMessage.Name = playerName;
                Message playerUpdateMessage = gameServerPlayerUpdateMessage;
                this.GameServer.SendMessageToClients(ref playerUpdateMessage);
                string chatText = AgeLocalizer.Instance.LocalizeString("%PlayerJoinedGameInProgress").Replace("$EmpireColor", majorEmpire.Color.GetAgeCompatibleColorCode(false)).Replace("$PlayerName", playerName);
                Message chatMessage = new GameServerChatMessage(ChatMessageType.System, global::Session.Time, this.GameServer.SteamIDUser, gameClientConnection.SteamIDRemote, chatText);
                this.GameServer.SendMessageToClients(ref chatMessage);
                // After the player update and the join announcement, clients are told to clear
                // their order history.
                Message clearOrderHistoryMessage = new GameServerClearOrderHistoryMessage();
                this.GameServer.SendMessageToClients(ref clearOrderHistoryMessage);
                break;
            }
            empireIndex++;
        }
        // This method is only called for connections with PendingConnection set, so the XOR clears
        // the flag. The flag is cleared even when no lobby empire matched the Steam ID.
        gameClientConnection.GameClientConnectionFlags ^= GameClientConnectionFlags.PendingConnection;
    }
}
