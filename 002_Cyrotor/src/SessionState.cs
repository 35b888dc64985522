/*
 * Base lobby state for a Session's state machine with shared helpers. It listens for session
 * changes from construction. While active it also listens for the local player's readiness, and
 * any change of it posts a move to Opened or OpenedAndReady. The helpers read and write the
 * lobby's "_Ready" countdown entry and each member's "Ready" flag. Begin and End must pair so the
 * readiness handler is added and removed once. A static event lets GUI code lock or unlock the
 * lobby.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class SessionState : FiniteState
{
    protected const double LockGuiTime = 5.0;
    /// <summary>
    /// Seconds added to Session.Time by StartCountdown; at Time 100 the launch time becomes 110.
    /// </summary>
    protected const double CountDownDuration = 10.0;
    protected const double LongCountDownDuration = 30.0;
    /// <summary>
    /// Static, so every SessionState instance raises the same subscribers, whichever state calls
    /// LockLobbyGUI.
    /// </summary>
    private static LockLobbyGUIEventHandler lockLobbyGUIHandler;

    public SessionState(Session session)
    {
        Diagnostics.Assert(session != null);
        this.Session = session;
        this.Session.SessionChange += new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
    }

    public static event LockLobbyGUIEventHandler OnLockLobbyGUI
    {
        add
        {
            lockLobbyGUIHandler += value;
        }
        remove
        {
            lockLobbyGUIHandler -= value;
        }
    }

    ~SessionState()
    {
        this.Session = null;
    }

    protected Session Session
    {
        get;
        private set;
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.Session.OnLocalPlayerReady += new Session.OnLocalPlayerReadyEventHandler(this.Session_OnLocalPlayerReady);
        Diagnostics.Log("[SessionState] " + base.GetType() + ".Begin()");
    }

    public override void End(bool abort)
    {
        base.End(abort);
        // Removing a new delegate works because delegates compare equal by target and method.
        this.Session.OnLocalPlayerReady -= new Session.OnLocalPlayerReadyEventHandler(this.Session_OnLocalPlayerReady);
    }

    /// <summary>
    /// Returns its argument so callers can use it inline; with no subscribers it only returns.
    /// </summary>
    protected bool LockLobbyGUI(bool locked)
    {
        if (lockLobbyGUIHandler != null)
        {
            lockLobbyGUIHandler(locked);
        }
        return locked;
    }

    protected bool IsEveryoneReady()
    {
        bool[] flagArray = this.Session.GetLobbyMemberDataOfEveryone<bool>("Ready", false);
        // A null result counts as not ready; an empty array would make All return true.
        if (flagArray != null)
        {
            return flagArray.All<bool>(b => b);
        }
        return false;
    }

    protected double GetRemainingCountdown()
    {
        Session.LobbyReadyState state = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
        // Goes negative once the launch time has passed; launch 110 at Time 104 gives 6.
        return (state.LaunchTime - Session.Time);
    }

    protected void StopCountdown()
    {
        // Launch time -1 marks an inactive countdown.
        this.Session.SetLobbyData("_Ready", new Session.LobbyReadyState(false, -1.0), true);
        this.LockLobbyGUI(false);
    }

    protected void StartCountdown(bool restart = false)
    {
        Session.LobbyReadyState readyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
        // Starts a countdown only when none is active, unless restart is set, so repeated calls
        // don't push the launch time back.
        if (!readyState.IsReady || (readyState.IsReady && restart == true))
        {
            this.LockLobbyGUI(false);
            double launchTime = Session.Time + CountDownDuration;
            this.Session.SetLobbyData("_Ready", new Session.LobbyReadyState(true, launchTime), true);
        }
    }

    protected void StartLongCountdown(bool restart = false)
    {
        Session.LobbyReadyState readyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
        if (!readyState.IsReady || (readyState.IsReady && restart == true))
        {
            this.LockLobbyGUI(false);
            // Same steps as StartCountdown, with a 30-second delay.
            double launchTime = Session.Time + LongCountDownDuration;
            this.Session.SetLobbyData("_Ready", new Session.LobbyReadyState(true, launchTime), true);
        }
    }

    protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.Terminating:
                {
                    Diagnostics.Assert(e.Session == this.Session);
                    // The state unhooks itself once its session terminates.
                    this.Session.SessionChange -= new EventHandler<SessionChangeEventArgs>(this.Session_SessionChange);
                    return;
                }
        }
    }

    private void Session_OnLocalPlayerReady(bool ready)
    {
        // Not ready returns to Opened; ready moves to OpenedAndReady.
        this.Session.PostStateChange(!ready ? typeof(SessionState_Opened) : typeof(SessionState_OpenedAndReady), new object[0]);
    }

    public delegate void LockLobbyGUIEventHandler(bool locked);
}
