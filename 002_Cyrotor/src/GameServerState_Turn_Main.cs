/*
 * Drives the main phase of a turn. Begin tells clients to begin the turn, looks up the AI helpers
 * and, for timed turns, starts a countdown sized by the largest city count. Each Run updates
 * battle encounters and ticks the AI. When every client reports finished and order processing is
 * in sync, it moves to GameServerState_Turn_Finished. It also sends eliminated human players to
 * the defeated state and drives the timer. When the timer expires, clients still in Turn_Main are
 * forced to Turn_Finished. A shorter last-player timer can take over when only one connected
 * client is still playing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameServerState_Turn_Main : GameServerState<GameServerState_Turn_Main>
{
	[Ancillary]
	private IBattleEncounterRepositoryService EncounterRepositoryService
	{
		get;
		set;
	}

	public GameServerState_Turn_Main(GameServer gameServer) : base(gameServer)
	{
		ISessionService service = Services.GetService<ISessionService>();
		Diagnostics.Assert(service != null);
		// Lobby settings default to false or zero, so a missing key leaves that timer feature off.
		this.useTimedTurns = service.Session.GetLobbyData<bool>("TimedTurn", false);
		this.endTurnTimerDuration = service.Session.GetLobbyData<float>("EndTurnTimer", 0f);
		this.additionalTimePerCity = service.Session.GetLobbyData<float>("EndTurnTimerPerCity", 0f);
		this.lastPlayerTimerDuration = service.Session.GetLobbyData<float>("EndTurnTimerLastPlayer", 0f);
		this.checkLastPlayer = (this.lastPlayerTimerDuration > 0f);
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameServerState_Turn_Main.");
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Begin));
		base.GameServer.SendMessageToClients(ref message, true);
		this.EncounterRepositoryService = base.GameServer.Game.GetService<IBattleEncounterRepositoryService>();
		if (AIScheduler.Services != null)
		{
			this.tickableRepository = (AIScheduler.Services.GetService<ITickableRepositoryAIHelper>() as TickableRepository);
			this.synchronousJobRepositoryAIHelper = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		}
		if (this.useTimedTurns)
		{
			this.endTurnTimerEnd = 0.0;
			// Starts at 1, so the per-city bonus counts at least one city. Example: a base of 60,
			// 10 per city and a largest empire of 4 cities gives 60 + 10 × 4 = 100 seconds.
			int maxCityCount = 1;
			if (this.additionalTimePerCity > 0f)
			{
				for (int i = 0; i < base.GameServer.Game.Empires.Length && this.additionalTimePerCity > 0f; i++)
				{
					MajorEmpire majorEmpire = base.GameServer.Game.Empires[i] as MajorEmpire;
					if (majorEmpire == null)
					{
						continue;
					}
					if (majorEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count > maxCityCount)
					{
						maxCityCount = majorEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Count;
					}
				}
			}
			this.checkLastPlayer = (this.lastPlayerTimerDuration > 0f);
			float timerDuration = this.endTurnTimerDuration + this.additionalTimePerCity * maxCityCount;
			// A total of zero starts no main timer, but the last-player timer can still start
			// later.
			if (timerDuration > 0f)
			{
				this.endTurnTimerCoroutine = Coroutine.StartCoroutine(this.RunEndTurnTimerAsync(timerDuration), null);
			}
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		if (this.lastPlayerTimerRunning)
		{
			// Sends clients a timer message that ends now and has a zero duration.
			Message message = new GameServerEndTurnTimerMessage(Session.Time, 0.0);
			base.GameServer.SendMessageToClients(ref message, true);
		}
		this.endTurnTimerCoroutine = null;
	}

	public override void Run()
	{
		base.Run();
		if (this.EncounterRepositoryService != null)
		{
			this.UpdateEncounters();
		}
		// While the AI still has synchronous jobs queued, Run returns early and skips the finish
		// check, the defeat check and the timer for this frame.
		if (VerifyGameClientStateSynchronization(new Type[]
		{
			typeof(GameClientState_Turn_Main),
			typeof(GameClientState_Turn_Finished)
		}) && base.GameServer.AIScheduler != null)
		{
			if (this.tickableRepository != null)
			{
				this.tickableRepository.Tick(true);
			}
			if (this.synchronousJobRepositoryAIHelper != null && !this.synchronousJobRepositoryAIHelper.IsEmpty)
			{
				return;
			}
		}
		if (VerifyGameClientStateSynchronization<GameClientState_Turn_Finished>() && VerifyGameClientOrderProcessingSynchronization(false))
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Finished), new object[0]);
		}
		this.CheckDefeatedClients();
		this.RunEndTurnTimer();
	}

	private void RunEndTurnTimer()
	{
		if (!this.useTimedTurns)
		{
			return;
		}
		if (this.checkLastPlayer)
		{
			double lastPlayerDuration = this.lastPlayerTimerDuration;
			if (lastPlayerDuration > 0.0)
			{
				int connectedCount = 0;
				int playingCount = 0;
				int finishedCount = 0;
				for (int i = 0; i < base.GameServer.GameClientConnections.Values.Count; i++)
				{
					GameClientConnection gameClientConnection = base.GameServer.GameClientConnections.Values.ElementAt(i);
					if (gameClientConnection.GameClientConnectionState != GameClientConnectionState.DisconnectedFromServer)
					{
						connectedCount++;
						Type type = Type.GetType(gameClientConnection.GameClientState);
						if (type == typeof(GameClientState_Turn_Main))
						{
							playingCount++;
						}
						else if (type == typeof(GameClientState_Turn_Finished))
						{
							finishedCount++;
						}
					}
				}
				// Fires only when exactly one connected client is playing, at least one has
				// finished and no connected client is in another state. Example: 1 in Main and 2
				// Finished fires, but 1 Main, 1 Finished and 1 in any other state does not.
				if (playingCount == 1 && finishedCount > 0 && playingCount + finishedCount == connectedCount)
				{
					// An end of zero means no timer is running. Otherwise the last-player timer
					// replaces the main one only if it ends sooner. Example: main ends in 90 s and
					// last-player is 30 s, so a new 30 s coroutine replaces the old one.
					if (Math.Abs(this.endTurnTimerEnd) < double.Epsilon || lastPlayerDuration < this.endTurnTimerEnd - Session.Time)
					{
						if (lastPlayerDuration > 0.0)
						{
							this.endTurnTimerCoroutine = Coroutine.StartCoroutine(this.RunEndTurnTimerAsync(lastPlayerDuration), null);
							this.lastPlayerTimerRunning = true;
						}
					}
					// Cleared whether or not a timer started, so this check succeeds at most once
					// per Begin.
					this.checkLastPlayer = false;
				}
			}
		}
		if (this.endTurnTimerCoroutine != null)
		{
			this.endTurnTimerCoroutine.Run();
		}
	}

	private IEnumerator RunEndTurnTimerAsync(double duration)
	{
		// Stores the absolute end time so RunEndTurnTimer can compare the time left against the
		// last-player duration.
		this.endTurnTimerEnd = Session.Time + duration;
		Message notificationMessage = new GameServerEndTurnTimerMessage(Session.Time + duration, duration);
		this.GameServer.SendMessageToClients(ref notificationMessage, true);
		yield return Coroutine.WaitForSeconds((float)duration);
		// Only authenticated clients still in Turn_Main are forced to finish; clients that already
		// finished get nothing.
		var clientsToSendStateChangeTo = (from c in this.GameServer.GameClientConnections
		where c.Value.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer && Type.GetType(c.Value.GameClientState) == typeof(GameClientState_Turn_Main)
		select c.Value.SteamIDRemote).ToArray<Cyrotor.Interop.Steamworks.SteamID>();
		Message stateMessage = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Finished));
		this.GameServer.SendMessage(ref stateMessage, clientsToSendStateChangeTo);
		yield break;
	}

	private void UpdateEncounters()
	{
		IEnumerator<BattleEncounter> enumerator = this.EncounterRepositoryService.GetEnumerator();
		while (enumerator.MoveNext())
		{
			BattleEncounter battleEncounter = enumerator.Current;
			battleEncounter.Update();
		}
	}

	/// <summary>
	/// A client counts as an eliminated empire's player when the lobby entry "Empire{i}" contains
	/// that client's remote ID as text. The Defeated change goes only to clients still in
	/// Turn_Main, so once a client leaves Turn_Main it is not sent again.
	/// </summary>
	private void CheckDefeatedClients()
	{
		for (int i = 0; i < base.GameServer.Game.Empires.Length; i++)
		{
			MajorEmpire majorEmpire = base.GameServer.Game.Empires[i] as MajorEmpire;
			if (majorEmpire != null && !majorEmpire.IsControlledByAI)
			{
				if (majorEmpire.IsEliminated)
				{
					for (int j = 0; j < base.GameServer.GameClientConnections.Values.Count; j++)
					{
						GameClientConnection gameClientConnection = base.GameServer.GameClientConnections.Values.ElementAt(j);
						if (gameClientConnection != null && gameClientConnection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer)
						{
							string empireSlotKey = string.Format("Empire{0}", i);
							string empireSlotData = base.GameServer.Session.GetLobbyData<string>(empireSlotKey, null);
							if (!string.IsNullOrEmpty(empireSlotData) && empireSlotData.Contains(gameClientConnection.SteamIDRemote.ToString()))
							{
								Type gameClientState = Type.GetType(gameClientConnection.GameClientState);
								if (gameClientState == typeof(GameClientState_Turn_Main))
								{
									Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Defeated));
									base.GameServer.SendMessage(ref message, new Cyrotor.Interop.Steamworks.SteamID[]
									{
										gameClientConnection.SteamIDRemote
									});
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stays null when AIScheduler.Services is null or the service is not a TickableRepository.
	/// </summary>
	private TickableRepository tickableRepository;

	private ISynchronousJobRepositoryAIHelper synchronousJobRepositoryAIHelper;

	private Coroutine endTurnTimerCoroutine;

	private bool useTimedTurns;

	private float endTurnTimerDuration;

	private float additionalTimePerCity;

	private float lastPlayerTimerDuration;

	/// <summary>
	/// Absolute session time at which the current timer expires; 0 means no timer has started.
	/// </summary>
	private double endTurnTimerEnd;

	/// <summary>
	/// Re-armed in Begin from lastPlayerTimerDuration and cleared once the last-player condition
	/// has been evaluated.
	/// </summary>
	private bool checkLastPlayer = true;

	private bool lastPlayerTimerRunning;
}
