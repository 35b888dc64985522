/*
 * Client state that tells local systems the game has ended once the session's victory lobby data
 * is set. While the loading screen is visible, Begin only redirects to the show-screens state.
 * Otherwise it subscribes to lobby data changes and notifies at once if the victory value is
 * already there. Notifying raises EventGameEnded through the event service from a coroutine that
 * Run pumps. The client moves on when an EventDealtWithGameEndingConditions is raised, and End
 * removes both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class GameClientState_DealWithGameEndingConditions : GameClientState
{
	private IGuiService guiService;
    private Coroutine coroutine;

	public GameClientState_DealWithGameEndingConditions(GameClient gameClient)
		: base(gameClient)
	{
	}

	// Fields - Properties

	private IEventService EventService
	{
		get;
		set;
	}

	private ISessionService SessionService
	{
		get;
		set;
	}

	// Methods

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		if (Cyrotor.Unity.Framework.Application.Version.Accessibility <= Cyrotor.Unity.Framework.Accessibility.Beta)
		{
			Diagnostics.Log("GameClientState_DealWithGameEndingConditions.");
		}

		guiService = Services.GetService<IGuiService>();
		Diagnostics.Assert(guiService != null);
		if (guiService.GetGuiPanel<LoadingScreen>().IsVisible)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_ShowScreens));
			// Returning here skips every subscription, so End later finds both services null and
			// removes nothing.
			return;
		}

        this.SessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(this.SessionService != null && this.SessionService.Session != null);
        this.SessionService.Session.LobbyDataChange += this.Session_LobbyDataChange;

        // A missing or empty victory value means the game has not ended yet; a later change to
        // that key triggers Notify through Session_LobbyDataChange.
        if (string.IsNullOrEmpty(this.SessionService.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null)) == false)
        {
            this.Notify();
        }
	}

	public override void End(bool abort)
	{
        if(this.EventService != null)
        {
            this.EventService.EventRaise -= this.EventService_EventRaise;
            this.EventService = null;
        }

        if (this.SessionService != null && this.SessionService.Session != null)
        {
            this.SessionService.Session.LobbyDataChange -= this.Session_LobbyDataChange;
            this.SessionService = null;
        }

		base.End(abort);
	}

	public override void Run()
	{
		base.Run();

        if (this.coroutine != null)
        {
            // The coroutine is stepped once per Run and dropped when it reports finished.
            this.coroutine.Run();
            if (this.coroutine.IsFinished)
            {
                this.coroutine = null;
            }
        }
	}

	private void Notify()
	{
        // Any coroutine that has not yet finished is replaced.
        this.coroutine = new Cyrotor.Unity.UnityCoroutine(this.NotifyAsync());
    }

	private IEnumerator NotifyAsync()
	{
        string lobbyDataVictory = this.GameClient.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
        Diagnostics.Log("Reading lobby data (key: '{0}', value: '{1}')", VictoryCondition.ReadOnlyVictory, lobbyDataVictory);

        this.EventService = Services.GetService<IEventService>();
        Diagnostics.Assert(this.EventService != null);
        // Subscribing before Notify means a reply raised during the Notify call is still seen.
        this.EventService.EventRaise += this.EventService_EventRaise;

        var eventGameEnded = new EventGameEnded();
		this.EventService.Notify(eventGameEnded);

        Diagnostics.Log("[Victory] Notified!");

        // The iterator does all its work on its first MoveNext and then ends.
        yield break;
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (e.RaisedEvent is EventDealtWithGameEndingConditions)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_DealtWithGameEndingConditions));
		}
	}

    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
        // Changes to other keys are ignored.
        if (e.Key == VictoryCondition.ReadOnlyVictory)
        {
            this.Notify();
        }
    }
}
