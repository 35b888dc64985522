/*
 * Shows the game's synchronization state as a tinted status symbol with a tooltip and, when the
 * local player hosts and a checksum mismatch is reported, a popup listing each human player's own
 * sync state. OnLoadGame subscribes to the synchronization service and caches the session; each
 * state-change event stores the new state and the optional in-transition flag, then calls
 * RefreshContent, which redraws from those stored fields. The popup offers buttons to dismiss it,
 * to have the server collect logs from mismatched players, or to ask for a rematch in the lobby.
 * OnUnloadGame removes the event handler and drops the cached service and session.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

#endregion

public class PlayersSyncStatusPanel : GuiPanel
{
    #region Public variables

    public AgeModifierAlpha AlphaModifier;
    public AgeTransform GlobalStatusArea;
    public AgePrimitive GlobalStatusSymbol;
    public AgeTransform PopupPanel;
    public AgePrimitiveLabel GlobalStatusLabel;
    public AgePrimitive JoiningPlayerSymbol;
    public AgeTransform PlayerSyncStatusTable;
    public AgeControlButton DismissButton;
    public AgeControlButton DumpLogsButton;
    public AgeControlButton BackToLobbyButton;
    public Transform PlayerSyncStatusLinePrefab;

    #endregion

    #region Private variables

    /// <summary>
    /// Row-filling callback for the player table, assigned in OnLoadGame so each refresh reuses one
    /// delegate instance.
    /// </summary>
    private AgeTransform.RefreshTableItem<PlayerSyncStatus> refreshPlayerSyncStatusLineDelegate = null;

    /// <summary>
    /// Reused on every popup refresh: cleared and refilled with one entry per human player.
    /// </summary>
    private List<PlayerSyncStatus> players = new List<PlayerSyncStatus>();
    private Session session;

    private ISynchronizationService synchronizationService;

    private SynchronizationState gameSynchronizationState;
    /// <summary>
    /// Only changed by an event that carries a non-null transition value, so it keeps its last
    /// value across events that omit it.
    /// </summary>
    private bool playerInTransition;

    #endregion

    #region Public Members

    /// <summary>
    /// Refreshes the content.
    /// </summary>
    public override void RefreshContent()
    {
        // Each handled state sets a localized tooltip key and a tint; TurnMismatch shares the grey
        // of Unset. Rematch changes neither, so the previous symbol stays; any unhandled state
        // throws.
        switch (this.gameSynchronizationState)
        {
            case SynchronizationState.Synchronized:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalSynchronized";
                this.GlobalStatusSymbol.TintColor = new Color(0, 0.8f, 0);
                break;
            }
            case SynchronizationState.Unset:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalUnset";
                this.GlobalStatusSymbol.TintColor = new Color(0.3f, 0.3f, 0.3f);
                break;
            }
            case SynchronizationState.TurnMismatch:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalTurnMismatch";
                this.GlobalStatusSymbol.TintColor = new Color(0.3f, 0.3f, 0.3f);
                break;
            }
            case SynchronizationState.ChecksumMismatch:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalDesync";
                this.GlobalStatusSymbol.TintColor = new Color(0.8f, 0, 0);
                break;
            }
            case SynchronizationState.PlayerMismatch:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalPlayerMismatch";
                this.GlobalStatusSymbol.TintColor = new Color(0.8f, 0, 0);
                break;
            }
            case SynchronizationState.MethodMismatch:
            {
                this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalMethodMismatch";
                this.GlobalStatusSymbol.TintColor = new Color(0.8f, 0.8f, 0);
                break;
            }
            case SynchronizationState.Rematch:
                break;
            default:
            {
                throw new System.ArgumentOutOfRangeException();
            }
        }

        // The popup appears only on the hosting side and only for ChecksumMismatch; every other
        // state, or a non-host session, hides it.
        this.PopupPanel.Visible = this.gameSynchronizationState == SynchronizationState.ChecksumMismatch && session.IsHosting;

        if (PopupPanel.Visible)
        {
            // Update player status
            IPlayerRepositoryService playerRepositoryService = (this.Game as Game).GetService<IPlayerRepositoryService>();
            Diagnostics.Assert(!(playerRepositoryService == null));

            // Rebuilt from the player repository on each refresh, so the rows show each player's
            // current per-player state, not a stored copy.
            players.Clear();
            foreach (Player player in playerRepositoryService.Where(p => p.Type == PlayerType.Human))
            {
                players.Add(new PlayerSyncStatus(player.LocalizedName, player.SynchronizationState));
            }
            // Creates enough rows from the prefab for the player count before the list is bound to
            // them.
            this.PlayerSyncStatusTable.ReserveChildren(players.Count, PlayerSyncStatusLinePrefab, "Unit");
            this.PlayerSyncStatusTable.RefreshChildrenIList(players, this.refreshPlayerSyncStatusLineDelegate, true, false);
            // Copies the key set by the switch, before any in-transition override below, so the
            // label always names the sync state.
            this.GlobalStatusLabel.Text = this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content;
            // Log collection is enabled only when the dumping method is ServerCollect.
            this.DumpLogsButton.AgeTransform.Enable = (GameManager.DumpingMethod == DumpingMethod.ServerCollect);
        }

        // Update global state
        if (playerInTransition)
        {
            // Applied last so it overrides the symbol chosen by the switch while a player is in
            // transition; the popup and label are unaffected.
            this.GlobalStatusSymbol.AgeTransform.AgeTooltip.Content = "%MultiplayerSyncGlobalPlayerInTransition";
            this.GlobalStatusSymbol.TintColor = new Color(0f, 0.4f, 0.8f);
        }
        base.RefreshContent();
    }

    #endregion

    #region Protected Members

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();

        this.refreshPlayerSyncStatusLineDelegate = RefreshPlayerSyncStatusLine;

        // Initialize services
        this.synchronizationService = Services.GetService<ISynchronizationService>();
        Diagnostics.Assert(!(this.synchronizationService == null));
        // Removed again in OnUnloadGame so the panel stops reacting after the game is unloaded.
        this.synchronizationService.SynchronizationStateChanged += ISynchronizationService_SynchronizationStateChanged;

        ISessionService sessionService = Services.GetService<ISessionService>();

        Diagnostics.Assert(sessionService != null && sessionService.Session != null);
        session = sessionService.Session as Session;

        // Until the first state-change event arrives, the symbol shows Unset and the popup stays
        // hidden.
        this.gameSynchronizationState = SynchronizationState.Unset;
        this.PopupPanel.Visible = false;
    }

    protected override void OnUnloadGame(IGame game)
    {
        if (this.synchronizationService != null)
        {
            this.synchronizationService.SynchronizationStateChanged -= ISynchronizationService_SynchronizationStateChanged;
            this.synchronizationService = null;
        }
        session = null;
        base.OnUnloadGame(game);
    }

    /// <summary>
    /// Called to show.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
    }

    /// <summary>
    /// Hides the popup only until the next RefreshContent, which shows it again if the host still
    /// has a checksum mismatch.
    /// </summary>
    protected void OnDismissCB(GameObject obj)
    {
        this.PopupPanel.Visible = false;
    }

    protected void OnDumpLogsCB(GameObject obj)
    {
        ISessionService sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(sessionService != null);
        Session session = sessionService.Session as Session;
        // Get the list of players
        IPlayerRepositoryService playerRepositoryService = Game.Services.GetService<IPlayerRepositoryService>();
        // The server is asked for dumps only from human players whose own state is
        // ChecksumMismatch, identified by Steam ID.
        Diagnostics.Assert(playerRepositoryService != null);
        // Call download method
        (session.GameServer as GameServer).DownloadDumps(playerRepositoryService.Where(p => p.Type == PlayerType.Human && p.SynchronizationState == SynchronizationState.ChecksumMismatch).Select(p => p.SteamID).ToArray());
    }

    /// <summary>
    /// Ready is cleared before the rematch request is posted, so the lobby starts with nobody
    /// marked ready.
    /// </summary>
    protected void OnBackToLobbyCB(GameObject obj)
    {
        ISessionService sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(sessionService != null);
        Session session = sessionService.Session as Session;
        // First assume that nobody is ready
        session.SetLobbyData(Empire.LobbyKey_Ready, new Session.LobbyReadyState(false,0), true);
        // Now Tells the server we asked for a rematch
        session.SetLobbyData(Session.LobbyKey_GameSyncState, SynchronizationState.Rematch.ToString(), true);
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Called once per row by RefreshChildrenIList; the row index is not used.
    /// </summary>
    private void RefreshPlayerSyncStatusLine(AgeTransform tableitem, PlayerSyncStatus playerSyncStatus, int index)
    {
        var player = tableitem.GetComponent<PlayerSyncStatusLine>();
        Diagnostics.Assert(player != null, "The MultiSyncStatusTable table item does not contain a SalableResourceStock component");
        player.RefreshContent(playerSyncStatus.PlayerName, playerSyncStatus.SyncStatus);
    }

    private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
    {
        this.gameSynchronizationState = e.SyncState;
        // A null value means the event says nothing about transition, so the stored flag is kept.
        if (e.PlayerInTransition != null)
        {
            this.playerInTransition = (bool)e.PlayerInTransition;
        }
        this.RefreshContent();
    }

    /// <summary>
    /// Name and state captured when the popup is refreshed; rows show these values until the next
    /// refresh.
    /// </summary>
    public class PlayerSyncStatus
    {
        public string PlayerName;
        public SynchronizationState SyncStatus;

        public PlayerSyncStatus(string name, SynchronizationState status)
        {
            PlayerName = name;
            SyncStatus = status;
        }
    }

    #endregion
}
