/*
 * Main open-lobby state. In hotseat mode with a ready local player, Begin goes straight to
 * launching. Otherwise it resets the local Ready flag and unlocks the GUI, and a host also stops
 * the countdown and clears the game-in-progress and server-ID entries. A client that is neither
 * hosting nor in hotseat mode and whose time service isn't partially synchronized goes to
 * Synchronizing. An already-ready "_Ready" entry moves to OpenedAndCounting, as does any later
 * "_Ready" change that reports ready.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Networking;

public class SessionState_Opened : SessionState
{
    public static bool ThisIsAHackButIAmReady;
    private ITimeSynchronizationService timeSyncService;

    public SessionState_Opened(Session session) : base(session)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
        if ((this.Session.SessionMode == SessionMode.Hotseat) && this.Session.LocalPlayerReady)
        {
            this.Session.PostStateChange(typeof (SessionState_OpenedAndLaunching), new object[0]);
        }
        else
        {
            this.Session.SetLobbyMemberData("Ready", false);
            this.LockLobbyGUI(false);
            if (this.Session.IsHosting)
            {
                // The host resets the shared lobby entries so a previous countdown or game doesn't
                // carry over.
                this.StopCountdown();
                this.Session.SetLobbyData("_GameInProgress", false, true);
                this.Session.SetLobbyData("__gameserverSteamID", 0u, true);
            }
            this.timeSyncService = Services.GetService<ITimeSynchronizationService>();
            Diagnostics.Assert(this.timeSyncService != null);
            // Hosts and hotseat sessions skip the time-sync check.
            if (((this.Session.SessionMode != SessionMode.Hotseat) && !this.Session.IsHosting) &&
                !this.timeSyncService.PartiallySynchronized)
            {
                this.Session.PostStateChange(typeof (SessionState_Synchronizing), new object[0]);
            }
            else
            {
                object readyData = this.Session.GetLobbyData("_Ready");
                // The entry may hold a LobbyReadyState object or its string form, so the direct
                // cast is tried first, then parsing.
                Session.LobbyReadyState state = (readyData as Session.LobbyReadyState) ??
                                                Session.LobbyReadyState.Parse(readyData as string);
                if (state.IsReady)
                {
                    this.Session.PostStateChange(typeof (SessionState_OpenedAndCounting), new object[0]);
                }
            }
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);
        this.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
    }

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        if (e.Key == "_Ready")
        {
            // Same object-or-string handling as in Begin.
            Session.LobbyReadyState state = (e.Data as Session.LobbyReadyState) ??
                                            Session.LobbyReadyState.Parse(e.Data as string);
            if (state.IsReady)
            {
                this.Session.PostStateChange(typeof (SessionState_OpenedAndCounting), new object[0]);
            }
        }
    }
}
