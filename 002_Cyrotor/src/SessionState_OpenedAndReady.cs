/*
 * Handles a lobby member who has declared ready, and moves the session toward counting. Begin
 * subscribes to lobby data changes, which End removes, and publishes Ready. It then checks lobby
 * flags in order: a game in progress jumps to launching, and a launch under way sends a client to
 * wait. Outside free-for-all mode, a host starts a countdown and a client inspects the shared
 * _Ready value. Run sends free-for-all sessions to counting every time, and sends other modes back
 * to opened once the local player is no longer ready.
 */
using System;
using Cyrotor.Unity.Session;

public class SessionState_OpenedAndReady : SessionState
{
	public SessionState_OpenedAndReady(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Subscribed before the checks below, so a _Ready change arriving after Begin is still
		// handled. End removes this same handler.
		this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
		this.Session.SetLobbyMemberData("Ready", true);
		if (this.Session.GetLobbyData<bool>("_GameInProgress", false))
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching), new object[0]);
			return;
		}
		// Only clients are sent to wait here. A host falls through to its countdown logic.
		if (this.Session.GetLobbyData<bool>("_Launching", false) && !this.Session.IsHosting)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenAndWait), new object[0]);
			return;
		}
		if (this.Session.SessionMode != SessionMode.FreeForAll)
		{
			if (this.Session.IsHosting)
			{
				// A host starts the short countdown when everyone is ready and the long one
				// otherwise, passing false to both.
				if (this.IsEveryoneReady())
				{
					this.StartCountdown(false);
					return;
				}
				this.StartLongCountdown(false);
				return;
			}
			else
			{
				// _Ready may be stored as a typed object or as a string. The typed read is tried
				// first, and the string is parsed only when that read yields null. When the typed
				// read succeeds, Begin does nothing more with it.
				var lobbyReadyState = this.Session.GetLobbyData<Session.LobbyReadyState>("_Ready", null);
				if (lobbyReadyState == null)
				{
					lobbyReadyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
					// Parse may return null, so a missing or unparsable string leaves the state
					// unchanged.
					if (lobbyReadyState != null && lobbyReadyState.IsReady)
					{
						this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
					}
				}

			}
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
	}

	public override void Run()
	{
		base.Run();
		// Checked on every Run, so a member who clears ready in a team mode returns to the opened
		// state on the next call.
		switch (this.Session.SessionMode)
		{
		case SessionMode.FreeForAll:
			this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
			break;
		case SessionMode.Faction:
		case SessionMode.Diplomacy:
		case SessionMode.Kaiserpot:
			if (!this.Session.LocalPlayerReady)
			{
				this.Session.PostStateChange(typeof(SessionState_Opened), new object[0]);
				return;
			}
			break;
		default:
			// Any mode other than the four listed throws.
			throw new ArgumentOutOfRangeException();
		}
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == "_Ready")
		{
			// Uses the same typed-then-parsed read as Begin. Only changes to the _Ready key are
			// considered.
			var gameReadyState = (e.Data as Session.LobbyReadyState) ?? Session.LobbyReadyState.Parse(e.Data as string);
			if (gameReadyState.IsReady)
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
			}
		}
	}
}
