using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.View;
using UnityEngine;
using Coroutine = Cyrotor.Coroutine;
using Random = UnityEngine.Random;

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
		// The ready state can come back as a typed object or as its serialized string, so both
		// forms are tried.
		this.lobbyReadyState = this.Session.GetLobbyData<Session.LobbyReadyState>("_Ready", null);
		if (this.lobbyReadyState == null)
		{
			this.lobbyReadyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
		}
		this.notify = false;
		this.lobbyGUILocked = false;
		this.countdownCoroutine = Coroutine.StartCoroutine(this.Countdown(), null);
		this.Session.LobbyMemberDataChange += new EventHandler<LobbyMemberDataChangeEventArgs>(this.Session_LobbyMemberDataChange);
		this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
		this.Session.LobbyChatUpdate += new EventHandler<LobbyChatUpdateEventArgs>(this.Session_LobbyChatUpdate);
	}

	public override void End(bool abort)
	{
		base.End(abort);
		// The lobby GUI is unlocked on every exit, aborted or not, so a lock taken during the last
		// five seconds never outlives this state.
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
			// Only the host publishes "_Launching", and only once, after the synchronized clock
			// passes the agreed launch time. Clients then change state through the lobby data
			// change event instead of their own clocks.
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
		// Start one second above the current remaining time, rounded, so the first pass can
		// announce the starting value. Example: 12.4 s left gives a threshold of 12.
		double threshold = Mathf.RoundToInt((float)remainingSeconds);

		var localizationService = Services.GetService<ILocalizationService>();
		while (remainingSeconds > 0d)
		{
			remainingSeconds = this.lobbyReadyState.LaunchTime - this.timeSynchronizationService.Time;

			// The threshold only moves down, so each whole second is checked once even though the
			// loop runs every frame.
			if (threshold >= remainingSeconds)
			{
				int secondsLeft = Mathf.RoundToInt((float)remainingSeconds);
				// Zero is skipped and a value already shown is not shown again. This keeps
				// rounding jitter near a second boundary from sending the same chat line twice.
				if(secondsLeft != this.lastDisplayValue && secondsLeft != 0)
				{
					// Below ten seconds every second is announced; above that, only multiples of
					// five. Example: 20, 15, 10, 9, 8 and so on down to 1.
					if(secondsLeft < 10 || secondsLeft % 5 == 0)
					{
						this.lastDisplayValue = secondsLeft;
						var message = localizationService.Localize("%LobbyCountdownUpdate").ToString().Replace("$Seconds", secondsLeft.ToString());
						this.Session.SendLocalChatMessage(string.Format("s:/{0}", message));
						var audioEventService = Services.GetService<IAudioEventService>();
						audioEventService.Play2DEvent("Gui/Interface/Lobby/TimerTick");
					}
				}
				// Example: at 11.6 s left the next check happens once the remaining time drops to
				// 11 or below.
				threshold = Mathf.RoundToInt((float)remainingSeconds - 1);
			}

			// Locking the lobby GUI so that it cannot be changed over the course of the countdown.
			if (remainingSeconds <= 5d && !this.lobbyGUILocked)
			{
				// The flag is set to whatever LockLobbyGUI returns, so if the lock call reports
				// false the next frame tries again.
				this.lobbyGUILocked = this.LockLobbyGUI(true);
			}

			// If we, for some reason, get back in the aboves 5 seconds window, the GUI will be unlocked
			if (remainingSeconds > 5d && this.lobbyGUILocked)
			{
				// A launch time that moves later, through a new "_Ready" value, can push the
				// countdown back above five seconds.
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
				// A launch time that differs by more than 0.1 s restarts the countdown. Smaller
				// differences are ignored, so echoes of the same value do not reset the display.
				if (Math.Abs(this.lobbyReadyState.LaunchTime - lobbyReadyState.LaunchTime) > 0.1)
				{
					this.lobbyReadyState = lobbyReadyState;
					this.countdownCoroutine = Coroutine.StartCoroutine(this.Countdown(), null);
					return;
				}
			}
			else
			{
				// A "_Ready" value that is no longer ready cancels the countdown. The state falls
				// back according to whether the local player is still marked ready.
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
				this.StartLongCountdown(true);
			}
		}
	}

	private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
	{
		if (this.Session.IsHosting)
		{
			// Any departure may leave only ready players behind, so the short countdown is used
			// when possible. A newcomer always gets the long countdown.
			switch (e.ChatMemberStateChange)
			{
			case LobbyChatUpdateStateChange.Left:
			case LobbyChatUpdateStateChange.Disconnected:
			case LobbyChatUpdateStateChange.Kicked:
			case LobbyChatUpdateStateChange.Banned:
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
public class SessionState_OpenedAndLaunched : SessionState
{
	public SessionState_OpenedAndLaunched(Session session)
		: base(session)
	{
	}
}
public class SessionState_OpenedAndLaunching : SessionState
{
	public static bool MasterVolumeRestorationNeeded;

	public static float MasterVolumeBeforeManualMute;

	private Coroutine coroutine;

	public SessionState_OpenedAndLaunching(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.Launch(), null);
		// A launching player is always marked ready, which includes players in FreeForAll who
		// skipped the countdown.
		this.Session.SetLobbyMemberData("Ready", true);
	}

	public override void Run()
	{
		base.Run();
		// Run is called before the finished check, so the frame that completes the launch also
		// posts the move to the launched state.
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunched), new object[0]);
		}
	}

	private IEnumerator Launch()
	{
		Diagnostics.MultiplayerProgress.Clear();
		var uiService = Services.GetService<IGuiService>();
		if (uiService != null)
		{
			var audioEventService = Services.GetService<IAudioEventService>();
			audioEventService.Play2DEvent("Gui/Interface/Lobby/StartGame");

			var audioService = Services.GetService<IAudioService>();
			// The master volume is stored in static fields before fading to silence over 2.5 s, so
			// it can be restored after this state object is gone.
			MasterVolumeRestorationNeeded = true;
			MasterVolumeBeforeManualMute = audioService.MasterVolume;
			audioService.SetCategoryVolume("master", 0f, 2.5f);

			var loading = uiService.GetGuiPanel<LoadingScreen>();
			if (loading != null)
			{
				uiService.Show(typeof(LoadingScreen), new object[] { true });
				var transform = loading.GetComponent<AgeTransform>();
				if (transform != null)
				{
					// The launch waits until the loading screen's show animation has finished, so
					// the heavy launch work starts behind a fully visible screen.
					while (transform.ModifiersRunning)
					{
						yield return null;
					}
				}
			}
		}
		// The server is launched before the client so the host's client has a local server to
		// join.
		if (this.Session.IsHosting)
		{
			((IGameServerLauncher)this.Session).Launch();
		}

		((IGameClientLauncher)this.Session).Launch();
		yield return null;
	}
}
public class SessionState_OpenedAndReady : SessionState
{
	public SessionState_OpenedAndReady(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.Session.LobbyDataChange += new EventHandler<LobbyDataChangeEventArgs>(this.Session_LobbyDataChange);
		this.Session.SetLobbyMemberData("Ready", true);
		// A game already in progress skips the countdown and goes straight to launching, for
		// example for a player who joins late.
		if (this.Session.GetLobbyData<bool>("_GameInProgress", false))
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndLaunching), new object[0]);
			return;
		}
		// A client that finds a launch already under way waits instead of counting down with a
		// launch time it may have missed.
		if (this.Session.GetLobbyData<bool>("_Launching", false) && !this.Session.IsHosting)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenAndWait), new object[0]);
			return;
		}
		if (this.Session.SessionMode != SessionMode.FreeForAll)
		{
			if (this.Session.IsHosting)
			{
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
				// This check only runs when the typed read gives null. A typed ready state that is
				// ready does not cause a state change here.
				var lobbyReadyState = this.Session.GetLobbyData<Session.LobbyReadyState>("_Ready", null);
				if (lobbyReadyState == null)
				{
					lobbyReadyState = Session.LobbyReadyState.Parse(this.Session.GetLobbyData<string>("_Ready", null));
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
			throw new ArgumentOutOfRangeException();
		}
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		if (e.Key == "_Ready")
		{
			var gameReadyState = (e.Data as Session.LobbyReadyState) ?? Session.LobbyReadyState.Parse(e.Data as string);
			if (gameReadyState.IsReady)
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
			}
		}
	}
}
public class SessionState_Opening : SessionState
{
	public SessionState_Opening(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("The session is being opened...");
	}
}
public class SessionState_Synchronizing : SessionState
{
	private Cyrotor.Unity.Networking.ITimeSynchronizationService timeSyncService;

	public SessionState_Synchronizing(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.timeSyncService = Services.GetService<ITimeSynchronizationService>();
		Diagnostics.Assert(this.timeSyncService != null);
		this.Session.SendLocalChatMessage("s:/" + AgeLocalizer.Instance.LocalizeString("%LobbyChatSynchronizing"));
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.Session.SendLocalChatMessage("s:/" + AgeLocalizer.Instance.LocalizeString("%LobbyChatSynchronized"));
	}

	public override void Run()
	{
		// Nothing happens until the clock is at least partly synchronized, because the countdown
		// depends on the synchronized time.
		if (this.timeSyncService.PartiallySynchronized)
		{
			object obj = this.Session.GetLobbyData("_Ready");
			var gameReadyState = (obj as Session.LobbyReadyState) ?? Session.LobbyReadyState.Parse(obj as string);
			if (gameReadyState.IsReady)
			{
				this.Session.PostStateChange(typeof(SessionState_OpenedAndCounting), new object[0]);
				return;
			}
			this.Session.PostStateChange(typeof(SessionState_Opened), new object[0]);
		}
	}
}
public class ParentSimulationDescriptorReference
{
	private SimulationDescriptor[] simulationDescriptors;

	public ParentSimulationDescriptorReference()
	{
	}

	[XmlAttribute]
	public bool IsTooltipHidden { get; set; }

	[XmlIgnore]
	public PathTokens ParentTags { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] SimulationDescriptors
	{
		get
		{
			// The descriptors are resolved from the database on first access and then cached.
			// Names not found stay as null entries, so the array always has the same length as the
			// references.
			if (this.simulationDescriptors == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				if (database == null)
				{
					Diagnostics.LogError("Can't retrieve SimulationDescriptor database.");
					return null;
				}
				// This assumes the references array is set, which XML deserialization does when
				// elements are present.
				this.simulationDescriptors = new SimulationDescriptor[this.SimulationDescriptorReferences.Length];
				for (int i = 0; i < this.SimulationDescriptorReferences.Length; i++)
				{
					SimulationDescriptor simulationDescriptor;
					if (database.TryGetValue(this.SimulationDescriptorReferences[i].Name, out simulationDescriptor))
					{
						this.simulationDescriptors[i] = simulationDescriptor;
					}
					else
					{
						this.simulationDescriptors[i] = null;
						Diagnostics.LogWarning("Can't find the element '{0}' in database of simulation object.", new object[]
						{
							this.SimulationDescriptorReferences[i]
						});
					}
				}
			}
			return this.simulationDescriptors;
		}
	}

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlAttribute("ParentTags")]
	public string XmlSerializableParentTags
	{
		get
		{
			if (this.ParentTags == null)
			{
				return string.Empty;
			}
			return this.ParentTags.ToString();
		}
		// Each assignment replaces ParentTags with a freshly parsed token set.
		set
		{
			this.ParentTags = new PathTokens();
			this.ParentTags.Parse(value);
		}
	}
}
public class SimulationDebugMode : Cyrotor.Unity.Framework.Behaviour
{
	private enum DebugMode
	{
		Default,
		Debug,
		None
	}

	private SimulationObject root;

	private SimulationObjectGUILayoutDebugger debugger;

	private Texture uiExpandedBackground;

	private Texture uiReducedBackground;

	[SerializeField]
	private Color uiBackgroundColor;

	[SerializeField]
	private GUIStyle uiBackgroundStyle;
	
	[SerializeField]
	private Rect uiExpandedScreenRect;

	[SerializeField]
	private Rect uiReducedScreenRect;

	[SerializeField]
	private GUIStyle uiTitleStyle;

	private Rect uiScreenRect;

	private Vector2 scrollPosition;

	private Game game;

	private bool isEnabled;

	private bool isExpanded;

	private bool isDockedToLeft;

	private AgeTransform inputGrabAgeTransform;

	private IGameService gameService;

	private ICursorService cursorService;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private SimulationObjectGUILayoutDebugger simulationDebugger = new SimulationObjectGUILayoutDebugger(true);

	private DebugMode currentDebugMode = DebugMode.None;

	#region Decision Maker debugger code
	private void InitializeDecisionMakerDebugger()
	{
		this.root = new SimulationObject("Root");
	}

	
	private void DiplayDecisionMakerDebugger()
	{
		this.debugger.OnGUI(this.root, Color.white);
	}
	#endregion

	#region Default debugger code
	private void DiplayDefaultDebugger()
	{
		Diagnostics.Assert(playerControllerRepository != null && playerControllerRepository.ActivePlayerController != null);
		var empire = playerControllerRepository.ActivePlayerController.Empire as Empire;
		if (empire == null)
		{
			return;
		}

		Diagnostics.Assert(this.simulationDebugger != null);
		Diagnostics.Assert(empire.SimulationObject != null);
		this.simulationDebugger.OnGUI(empire.SimulationObject, empire.Color);
		// The refresh button is enabled only while properties are dirty, and GUI.enabled is
		// restored afterwards so later controls are not greyed out.
		GUI.enabled = empire.SimulationObject.IsPropertiesDirty;
		if (GUILayout.Button("Refresh properties", new GUILayoutOption[0]))
		{
			empire.Refresh(false);
		}

		GUI.enabled = true;
	}

	private void InitializeDefaultDebugger()
	{
		currentDebugMode = DebugMode.Default;
	}

	private void ReleaseDefaultDebugger()
	{
		currentDebugMode = DebugMode.None;
	}
	#endregion

	#region Public
	private bool IsDockedToLeft
	{
		get
		{
			return isDockedToLeft;
		}
		set
		{
			isDockedToLeft = value;
			this.UpdateUIScreenRect();
		}
	}

	private bool IsExpanded
	{
		get
		{
			return isExpanded;
		}
		set
		{
			isExpanded = value;
			this.UpdateUIScreenRect();
		}
	}


	public void Release()
	{
		this.ReleaseCurrentMode();
		if (cursorService != null)
		{
			this.cursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		}
		if (this.gameService != null)
		{
			this.gameService.GameChange -= new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
		}
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}

		if (this.game != null)
		{
			this.OnReleaseGame();
		}

		if (this.inputGrabAgeTransform != null)
		{
			this.inputGrabAgeTransform.Visible = false;
			this.inputGrabAgeTransform = null;
		}

		this.playerControllerRepository = null;
		this.gameService = null;
		this.cursorService = null;
	}
	#endregion

	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(base.Start());

		var aiDebugInputGrabObject = GameObject.Find("06-AIDebugInputGrab");
		if (aiDebugInputGrabObject == null)
		{
			Diagnostics.LogWarning("Can't retrieve AIDebugInputGrab object.");
		}
		else
		{
			this.inputGrabAgeTransform = aiDebugInputGrabObject.GetComponent<AgeTransform>();
			Diagnostics.Assert(this.inputGrabAgeTransform != null);
			this.inputGrabAgeTransform.Position = !this.IsExpanded ? this.uiReducedScreenRect : this.uiExpandedScreenRect;
			this.inputGrabAgeTransform.Visible = true;
		}

		var texture = new Texture2D((int)this.uiExpandedScreenRect.width, (int)this.uiExpandedScreenRect.height);
		texture.SetColor(uiBackgroundColor);
		this.uiExpandedBackground = texture;

		texture = new Texture2D((int)this.uiReducedScreenRect.width, (int) this.uiReducedScreenRect.height);
		texture.SetColor(uiBackgroundColor);
		this.uiReducedBackground = texture;
		this.UpdateUIScreenRect();

		// Initialization of the Decision Maker debugger
		this.InitializeDecisionMakerDebugger();

		this.cursorService = Services.GetService<ICursorService>();
		if (this.cursorService != null)
		{
			this.cursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		}
		else
		{
			// Without a cursor service the overlay is turned on at once in Debug mode, and the
			// default mode is not applied below.
			this.isEnabled = true;
			this.currentDebugMode = DebugMode.Debug;
		}

		this.gameService = Services.GetService<IGameService>();
		if (this.gameService != null)
		{
			if (this.gameService.Game != null)
			{
				// A game that already exists is handled as if it had just been created, because
				// the subscription made next would never report it.
				this.GameService_GameChange(this, new GameChangeEventArgs(GameChangeAction.Create, this.gameService.Game as Game));
			}
			this.gameService.GameChange += new EventHandler<GameChangeEventArgs>(this.GameService_GameChange);
		}

		if (this.currentDebugMode != DebugMode.Debug)
		{
			this.BackToDefaultMode();
		}
	}

	#region Services event handlers
	private void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.BackToDefaultMode();
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
	{
		switch (eventArgs.Action)
		{
		case GameChangeAction.Create:
			this.OnCreateGame(eventArgs.Game as Game);
			break;
		case GameChangeAction.Release:
		case GameChangeAction.Exception:
			this.OnReleaseGame();
			break;
		}
	}

	private void OnCreateGame(Game game)
	{
		Diagnostics.Log("[SimulationDebugMode] Create game.");

		this.game = game;
		if (this.game == null)
		{
			Diagnostics.LogError("Created game is null.");
			return;
		}

		this.playerControllerRepository = this.game.Services.GetService<IPlayerControllerRepositoryService>();
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}

		this.isEnabled = true;
	}

	private void OnReleaseGame()
	{
		Diagnostics.Log("[SimulationDebugMode] Release game.");

		this.ReleaseCurrentMode();
		this.currentDebugMode = DebugMode.None;

		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository.ActivePlayerControllerChange -= new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepository_ActivePlayerControllerChange);
		}
		this.playerControllerRepository = null;
		this.game = null;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs eventArgs)
	{
	}
	#endregion

	#region Modes code
	private void BackToDefaultMode()
	{
		this.ReleaseCurrentMode();
		this.InitializeDefaultDebugger();
	}

	/// <summary>
	/// Debug mode has no release path here and is logged as an error if released.
	/// </summary>
	private void ReleaseCurrentMode()
	{
		switch (this.currentDebugMode)
		{
			case DebugMode.Default:
				this.ReleaseDefaultDebugger();
				break;
			case DebugMode.None:
				break;
			case DebugMode.Debug:
			default:
				Diagnostics.LogError("Not implemented mode: {0}.", new object[] {this.currentDebugMode});
				break;
		}
	}

	private void DiplayNotImplementedDebugger()
	{
		GUILayout.Label("Not implemented debugger", this.uiTitleStyle, new GUILayoutOption[0]);
	}
	#endregion

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			this.IsExpanded = !this.IsExpanded;
		}
		if (Input.GetKeyDown(KeyCode.Keypad4))
		{
			this.IsDockedToLeft = true;
		}
		if (Input.GetKeyDown(KeyCode.Keypad6))
		{
			this.IsDockedToLeft = false;
		}
	}

	private void OnGUI()
	{
		if (!this.isEnabled)
		{
			return;
		}

		GUILayout.BeginArea(this.uiScreenRect, (!this.IsExpanded) ? this.uiReducedBackground : this.uiExpandedBackground, this.uiBackgroundStyle);

		GUILayout.BeginHorizontal();
		if (GUILayout.Button((!this.IsExpanded) ? "+" : "-", new GUILayoutOption[]
		{
			GUILayout.Width(28f)
		}))
		{
			this.IsExpanded = !this.IsExpanded;
		}
		GUILayout.Label(string.Format("Simulation Debugger - {0}", this.currentDebugMode), this.uiTitleStyle, new GUILayoutOption[0]);
		if (GUILayout.Button((!this.IsDockedToLeft) ? "<" : ">", new GUILayoutOption[]
		{
			GUILayout.Width(28f)
		}))
		{
			this.IsDockedToLeft = !this.IsDockedToLeft;
		}
		GUILayout.EndHorizontal();
		
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);

		switch (currentDebugMode)
		{
			case DebugMode.Default:
				this.DiplayDefaultDebugger();
				break;
			case DebugMode.Debug:
				this.DiplayDecisionMakerDebugger();
				break;
			default:
				this.DiplayNotImplementedDebugger();
				break;
		}
		
		GUILayout.EndScrollView();
		GUILayout.EndArea();


	}

	private void WeightLabel(float weight, params GUILayoutOption[] options)
	{
		// Weights near zero show as yellow-green; the red part grows with weight, and the green
		// part shrinks past 0.5. Example: a weight of 1 gives (1, 0.5, 0.5).
		Color color = new Color(Mathf.Clamp01(0.5f + weight), Mathf.Clamp01(1.5f - weight), 0.5f);
		Cyrotor.Unity.UI.GUILayout.Label(weight.ToString("F"), color, options);
	}

	private void UpdateUIScreenRect()
	{
		Rect rect = (!this.IsExpanded) ? this.uiReducedScreenRect : this.uiExpandedScreenRect;
		// When docked right, the x offset is measured from the right edge of the screen. Example:
		// screen width 1920, x 10 and width 400 give an x of 1510.
		this.uiScreenRect = new Rect((!this.IsDockedToLeft) ? (Screen.width - rect.x - rect.width) : rect.x, rect.y, rect.width, rect.height);
		if (this.inputGrabAgeTransform != null)
		{
			// The input-grab transform follows the panel so clicks on the overlay are captured
			// there.
			this.inputGrabAgeTransform.Position = this.uiScreenRect;
		}
	}
}
public static class SimulationObjectWrapperExtension
{
	public static void ApplyDeportedDescriptor(this SimulationObjectWrapper wrapper, ParentSimulationDescriptorReference[] deportedDescriptors)
	{
		// An object without a parent has nothing to apply or remove, and the call does nothing.
		if (wrapper.SimulationObject.Parent != null)
		{
			for (int i = 0; i < deportedDescriptors.Length; i++)
			{
				if (SimulationPath.ValidateTag(wrapper.SimulationObject.Parent.Tags, deportedDescriptors[i].ParentTags))
				{
					// Descriptors are added through the resolved list, which can hold null entries
					// for names missing from the database.
					for (int j = 0; j < deportedDescriptors[i].SimulationDescriptors.Length; j++)
					{
						wrapper.SimulationObject.Parent.AddDescriptor(deportedDescriptors[i].SimulationDescriptors[j]);
					}
				}
			}
		}
	}

	public static void RemoveDeportedDescriptor(this SimulationObjectWrapper wrapper, ParentSimulationDescriptorReference[] deportedDescriptors)
	{
		if (wrapper.SimulationObject.Parent != null)
		{
			for (int i = 0; i < deportedDescriptors.Length; i++)
			{
				if (SimulationPath.ValidateTag(wrapper.SimulationObject.Parent.Tags, deportedDescriptors[i].ParentTags))
				{
					// Removal goes by reference name rather than by resolved descriptor, so names
					// that failed to resolve are removed too.
					for (int j = 0; j < deportedDescriptors[i].SimulationDescriptorReferences.Length; j++)
					{
						wrapper.SimulationObject.Parent.RemoveDescriptorByName(deportedDescriptors[i].SimulationDescriptorReferences[j].Name);
					}
				}
			}
		}
	}
}
public class SteamManager : global::Cyrotor.Unity.Steam.SteamManager
{
	public SteamManager()
	{
	}
}
public class SteamNetworkingManager : global::Cyrotor.Unity.Steam.SteamNetworkingManager
{
	public SteamNetworkingManager()
	{
	}
}
