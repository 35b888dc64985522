/*
 * Holds a joining player in a locked, waiting lobby. Begin clears the member's Ready flag, locks
 * the lobby GUI, shows a please-wait panel and watches lobby data and owner changes. Once
 * "_GameInProgress" turns true it moves to OpenedAndReady. A change of lobby owner moves it to
 * Opened. End undoes the lock, the panel and the subscriptions.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

public class SessionState_OpenAndWait : SessionState
{
    public SessionState_OpenAndWait(Session session) : base(session)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("[OpenAndWait] Begin()");
        this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
        this.Session.LobbyOwnerChange += new EventHandler<LobbyOwnerChangeEventArgs>(this.Session_LobbyOwnerChange);
        this.Session.SetLobbyMemberData("Ready", false);
        this.LockLobbyGUI(true);
        PleaseWaitPanel.Instance.Show("%JoinAfterHostHasLoaded");
    }

    public override void End(bool abort)
    {
        base.End(abort);
        Diagnostics.Log("[OpenAndWait] End()");
        this.LockLobbyGUI(false);
        PleaseWaitPanel.Instance.Hide(false);
        if (this.Session != null)
        {
            this.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
            this.Session.LobbyOwnerChange -= new EventHandler<LobbyOwnerChangeEventArgs>(this.Session_LobbyOwnerChange);
        }
    }

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        // Convert.ToBoolean accepts a bool or a string such as "True"; changes to other keys are
        // ignored.
        if ((e.Key == "_GameInProgress") && Convert.ToBoolean(e.Data))
        {
            this.Session.PostStateChange(typeof (SessionState_OpenedAndReady), new object[0]);
        }
    }

    private void Session_LobbyOwnerChange(object sender, LobbyOwnerChangeEventArgs e)
    {
        // Any owner change sends the player back to Opened, whoever the new owner is.
        this.Session.PostStateChange(typeof (SessionState_Opened), new object[0]);
    }
}
