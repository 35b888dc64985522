/*
 * Runs the lobby's countdown to launch while the lobby data "_Ready" holds a launch time. Begin
 * reads that state and starts Countdown, which Run advances each frame; it posts chat ticks and
 * locks the lobby GUI near the end. The handlers added in Begin and removed in End restart the
 * countdown or leave for the launching, ready or opened state. "_Launching" arriving true is what
 * moves to launching, and here only the host writes it.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using UnityEngine;
using Coroutine = Cyrotor.Coroutine;

public class SessionState_OpenedAndCounting : SessionState
{
	private Cyrotor.Unity.Networking.ITimeSynchronizationService timeSynchronizationService;

	private Coroutine countdownCoroutine;

	private Session.LobbyReadyState lobbyReadyState;

	private bool notify;

	private bool lobbyGUILocked;

	private int lastDisplayValue;

	public SessionState_OpenedAndCounting(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
		// The "_Ready" data may be stored as the object itself or as its string form, hence the
		// parse when the typed read gives null.
		this.lobbyReadyState = this.Session.GetLobbyData<Session.LobbyReadyState>("_Ready", null);
		if (this.lobbyReadyState == null)
		{
			this.lobbyReadyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
		}
		this.notify = false;
		this.lobbyGUILocked = false;
		// The coroutine does not run by itself: Run advances it each frame until it finishes.
		this.countdownCoroutine = Coroutine.StartCoroutine(this.Countdown(), null);
		this.Session.LobbyMemberDataChange += new EventHandler<LobbyMemberDataChangeEventArgs>(this.Session_LobbyMemberDataChange);
		this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
		this.Session.LobbyChatUpdate += new EventHandler<LobbyChatUpdateEventArgs>(this.Session_LobbyChatUpdate);
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.LockLobbyGUI(false);
		this.Session.LobbyMemberDataChange -= new EventHandler<LobbyMemberDataChangeEventArgs>(this.Session_LobbyMemberDataChange);
		this.Session.LobbyDataChange -= new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
		this.Session.LobbyChatUpdate -= new EventHandler<LobbyChatUpdateEventArgs>(this.Session_LobbyChatUpdate);
	}

	public override void Run()
	{
		base.Run();
		switch (this.Session.SessionMode)
		{
		case SessionMode.Faction:
		case SessionMode.Diplomacy:
		case SessionMode.Kaiserpot:
			// notify makes the host write "_Launching" once instead of every frame after the
			// launch time.
			if (this.Session.IsHosting && this.timeSynchronizationService.Time > this.lobbyReadyState.LaunchTime && !this.notify)
			{
				this.Session.SetLobbyData("_Launching", true, true);
				this.notify = true;
			}

			if (!this.countdownCoroutine.IsFinished)
			{
				this.countdownCoroutine.Run();
			}
			break;
		case SessionMode.FreeForAll:
			// Free-for-all has no countdown: the state moves straight on to launching.
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching), new object[0]);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	[ToutePourriteAttribute(Author = "QX")]
	private IEnumerator Countdown()
	{
		double remainingSeconds = this.lobbyReadyState.LaunchTime - this.timeSynchronizationService.Time;
		// The next whole second to announce; a tick happens once the remaining time falls to it,
		// and it then drops by one second.
		double threshold = Mathf.RoundToInt((float)remainingSeconds);

		var localizationService = Services.GetService<ILocalizationService>();
		while (remainingSeconds > 0d)
		{
			remainingSeconds = this.lobbyReadyState.LaunchTime - this.timeSynchronizationService.Time;

			if (threshold >= remainingSeconds)
			{
				// With LaunchTime about 12.3 s ahead, threshold is 12: at 11.9 s left, 12 is
				// neither below 10 nor a multiple of 5, so nothing is said and threshold becomes
				// 11; at 9.99 s, secondsLeft is 10, so "10" is sent. Zero is never announced.
				int secondsLeft = Mathf.RoundToInt((float)remainingSeconds);
				if(secondsLeft != this.lastDisplayValue && secondsLeft != 0)
				{
					if(secondsLeft < 10 || secondsLeft % 5 == 0)
					{
						this.lastDisplayValue = secondsLeft;
						var message = localizationService.Localize("%LobbyCountdownUpdate").ToString().Replace("$Seconds", secondsLeft.ToString());
						this.Session.SendLocalChatMessage(string.Format("s:/{0}", message));
						var audioEventService = Services.GetService<IAudioEventService>();
						audioEventService.Play2DEvent("Gui/Interface/Lobby/TimerTick");
					}
				}
				threshold = Mathf.RoundToInt((float)remainingSeconds - 1);
			}

			// Locking the lobby GUI so that it cannot be changed over the course of the countdown.
			if (remainingSeconds <= 5d && !this.lobbyGUILocked)
			{
				// lobbyGUILocked keeps what LockLobbyGUI returns, so a lock call that returns
				// false is tried again on the next frame.
				this.lobbyGUILocked = this.LockLobbyGUI(true);
			}

			// If we, for some reason, get back in the aboves 5 seconds window, the GUI will be unlocked
			if (remainingSeconds > 5d && this.lobbyGUILocked)
			{
				this.lobbyGUILocked = this.LockLobbyGUI(false);
			}

			yield return null;
		}

		yield break;
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == "_Launching" && Convert.ToBoolean(e.Data))
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching), new object[0]);
		}
		else if (e.Key == "_Ready")
		{
			Session.LobbyReadyState lobbyReadyState = Session.LobbyReadyState.Parse(Convert.ToString(e.Data));
			if (lobbyReadyState.IsReady)
			{
				// A ready state whose launch time moved by no more than 0.1 s is ignored; a larger
				// shift restarts Countdown, and the old coroutine stops because Run only advances
				// the one in the field.
				if (Math.Abs(this.lobbyReadyState.LaunchTime - lobbyReadyState.LaunchTime) > 0.1)
				{
					this.lobbyReadyState = lobbyReadyState;
					this.countdownCoroutine = Coroutine.StartCoroutine(this.Countdown(), null);
					return;
				}
			}
			else
			{
				// When the lobby's ready state is cleared, the local player goes back to the state
				// that matches their own readiness.
				if(this.Session.LocalPlayerReady)
				{
					this.Session.PostStateChange(typeof(SessionState_OpenedAndReady), new object[0]);
				}
				else
				{
					this.Session.PostStateChange(typeof(SessionState_Opened), new object[0]);
				}
			}
		}
	}

	private void Session_LobbyMemberDataChange(object sender, LobbyMemberDataChangeEventArgs e)
	{
		if (this.Session.IsHosting)
		{
			if (this.IsEveryoneReady())
			{
				this.StartCountdown(true);
			}
			else if (!this.Session.GetLobbyMemberData<bool>(e.SteamIDMember, "Ready", false) && this.GetRemainingCountdown() < 10.0)
			{
				// Reached when not everyone is ready: only a member who is not ready, with under
				// 10 seconds left, calls StartLongCountdown.
				this.StartLongCountdown(true);
			}
		}
	}

	private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
	{
		if (this.Session.IsHosting)
		{
			switch (e.ChatMemberStateChange)
			{
			case LobbyChatUpdateStateChange.Left:
			case LobbyChatUpdateStateChange.Disconnected:
			case LobbyChatUpdateStateChange.Kicked:
			case LobbyChatUpdateStateChange.Banned:
				// A member leaving may leave everyone who remains ready, hence the same choice as
				// for a member data change.
				if (this.IsEveryoneReady())
				{
					this.StartCountdown(true);
				}
				else
				{
					this.StartLongCountdown(true);
				}
				break;
			case LobbyChatUpdateStateChange.Entered:
				this.StartLongCountdown(true);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
