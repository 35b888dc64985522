using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// A battle as the game client sees it: its contenders (the garrisons that fight, grouped by
/// side), the armies that watch it, its state and phases (setup, deployment, targeting, rounds),
/// its battle zone, and the rewards it gives. Contenders of the same group are allies.
/// </summary>
public class Encounter : IGameEntity, IDisposable, IWorldEntityMappingOverride
{
	private readonly List<Contender> contenders = new List<Contender>();

	private readonly Dictionary<int, List<IDroppable>> rewardsByEmpireIndex = new Dictionary<int, List<IDroppable>>();

	private EncounterState encounterState;

	private Encounter.PhaseTime deployementPhaseTime = new Encounter.PhaseTime();

	public Encounter(GameEntityGUID guid)
	{
		this.GUID = guid;
		this.ExternalArmies = new List<GameEntityGUID>();
		this.SetupPhaseTime = new Encounter.PhaseTime();
		this.TargetingPhaseTime = new Encounter.PhaseTime();
		this.encounterState = EncounterState.Invalid;
	}

	public event EventHandler<ContenderCollectionChangeEventArgs> ContenderCollectionChange;

	public event EventHandler<ContenderDeploymentChangeEventArgs> ContenderDeploymentChange;

	public event EventHandler<ContenderStateChangeEventArgs> ContenderStateChange;

	public event EventHandler<ContenderUpdateEventArgs> ContenderUpdate;

	public event EventHandler<DeployementPhaseTimeChangedEventArgs> DeployementPhaseTimeChanged;

	public event EventHandler<RoundUpdateEventArgs> DeploymentUpdate;

	public event EventHandler<EncounterStateChangeEventArgs> EncounterStateChange;

	public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn;

	public event EventHandler<EventArgs> RoundEnd;

	public event EventHandler<RoundUpdateEventArgs> RoundUpdate;

	public event EventHandler<TargetingPhaseStartEventArgs> TargetingPhaseUpdate;

	public GameEntityGUID GUID { get; private set; }

	public BattlePhase BattlePhase
	{
		get
		{
			if (this.BattleSequence == null || this.BattleSequence.BattlePhases == null || this.BattlePhaseIndex < 0 || this.BattlePhaseIndex >= this.BattleSequence.BattlePhases.Length)
			{
				return null;
			}
			return this.BattleSequence.BattlePhases[this.BattlePhaseIndex];
		}
	}

	public int BattlePhaseIndex { get; set; }

	public int BattleRoundIndex { get; set; }

	public BattleSequence BattleSequence { get; set; }

	public BattleZone BattleZone { get; set; }

	public List<Contender> Contenders
	{
		get
		{
			return this.contenders;
		}
	}

	public Encounter.PhaseTime DeployementPhaseTime
	{
		get
		{
			return this.deployementPhaseTime;
		}
		set
		{
			this.deployementPhaseTime = value;
			if (this.DeployementPhaseTimeChanged != null)
			{
				this.DeployementPhaseTimeChanged(this, new DeployementPhaseTimeChangedEventArgs(value));
			}
		}
	}

	/// <summary>
	/// Setting the state raises EncounterStateChange.
	/// </summary>
	public EncounterState EncounterState
	{
		get
		{
			return this.encounterState;
		}
		set
		{
			if (this.encounterState != value)
			{
				this.encounterState = value;
				if (this.EncounterStateChange != null)
				{
					this.EncounterStateChange(this, new EncounterStateChangeEventArgs(this, value));
				}
			}
		}
	}

	/// <summary>
	/// The armies (their GUIDs) that watch the battle from around it without fighting.
	/// </summary>
	public List<GameEntityGUID> ExternalArmies { get; private set; }

	/// <summary>
	/// An instant battle is resolved at once, without deployment or targeting by the players.
	/// </summary>
	public bool Instant
	{
		get
		{
			return this.OrderCreateEncounter != null && this.OrderCreateEncounter.Instant;
		}
	}

	public List<GuiGarrison> ManualSortedReinforcements { get; set; }

	public OrderBeginEncounter OrderBeginEncounter { get; set; }

	public OrderCreateEncounter OrderCreateEncounter { get; set; }

	public Encounter.PhaseTime SetupPhaseTime { get; set; }

	public Encounter.PhaseTime TargetingPhaseTime { get; set; }

	public bool VisibilityDirty { get; set; }

	public Contender AddContender(GameEntityGUID guid, byte group, bool isReinforcement)
	{
		return this.AddContender(new Contender(guid, group, isReinforcement, this));
	}

	/// <summary>
	/// Adds a contender made for this encounter (of the kind of its garrison).
	/// </summary>
	public Contender AddContender(Contender contender)
	{
		this.contenders.Add(contender);
		if (this.ContenderCollectionChange != null)
		{
			this.ContenderCollectionChange(this, new ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction.Add, this, contender));
		}
		return contender;
	}

	public bool RemoveContender(Contender contender)
	{
		if (!this.contenders.Remove(contender))
		{
			return false;
		}
		if (this.ContenderCollectionChange != null)
		{
			this.ContenderCollectionChange(this, new ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction.Remove, this, contender));
		}
		contender.Dispose();
		return true;
	}

	/// <summary>
	/// The contenders that fight on the empire's side: those of the groups where the empire has a
	/// contender.
	/// </summary>
	public IEnumerable<Contender> GetAlliedContendersFromEmpire(Empire empire)
	{
		HashSet<byte> groups = new HashSet<byte>(from contender in this.contenders
		where contender.Empire == empire
		select contender.Group);
		return from contender in this.contenders
		where groups.Contains(contender.Group)
		select contender;
	}

	public IEnumerable<Contender> GetEnemiesContenderFromEmpire(Empire empire)
	{
		HashSet<byte> groups = new HashSet<byte>(from contender in this.contenders
		where contender.Empire == empire
		select contender.Group);
		return from contender in this.contenders
		where !groups.Contains(contender.Group)
		select contender;
	}

	public Contender GetFirstEnemyContenderFromEmpire(Empire empire)
	{
		return this.GetEnemiesContenderFromEmpire(empire).FirstOrDefault<Contender>();
	}

	public IEnumerable<Contender> GetOwnContenderFromEmpire(Empire empire)
	{
		return from contender in this.contenders
		where contender.Empire == empire
		select contender;
	}

	/// <summary>
	/// Victory when one of the empire's side survives and the other side does not, defeat in the
	/// opposite case, draw when both or neither survive; while the battle lasts, it is still in
	/// progress.
	/// </summary>
	public EncounterResult GetEncounterResultForEmpire(Empire empire)
	{
		List<Contender> own = this.GetOwnContenderFromEmpire(empire).ToList<Contender>();
		if (own.Count == 0)
		{
			return EncounterResult.NotAContender;
		}
		if (this.encounterState != EncounterState.BattleHasEnded)
		{
			return EncounterResult.BattleIsStillInProgress;
		}
		bool alliesSurvived = this.GetAlliedContendersFromEmpire(empire).Any((Contender contender) => contender.ContenderState == ContenderState.Survived);
		bool enemiesSurvived = this.GetEnemiesContenderFromEmpire(empire).Any((Contender contender) => contender.ContenderState == ContenderState.Survived);
		if (alliesSurvived && !enemiesSurvived)
		{
			return EncounterResult.Victory;
		}
		if (!alliesSurvived && enemiesSurvived)
		{
			return EncounterResult.Defeat;
		}
		return EncounterResult.Draw;
	}

	public EncounterUnit GetEncounterUnitByGUID(GameEntityGUID unitGuid)
	{
		for (int index = 0; index < this.contenders.Count; index++)
		{
			List<EncounterUnit> encounterUnits = this.contenders[index].EncounterUnits;
			if (encounterUnits == null)
			{
				continue;
			}
			EncounterUnit encounterUnit = encounterUnits.Find((EncounterUnit match) => match.Unit != null && match.Unit.GUID == unitGuid);
			if (encounterUnit != null)
			{
				return encounterUnit;
			}
		}
		return null;
	}

	/// <summary>
	/// The rewards the empire won in this battle (an empty list when none).
	/// </summary>
	public List<IDroppable> GetRewardFor(int empireIndex)
	{
		List<IDroppable> rewards;
		if (!this.rewardsByEmpireIndex.TryGetValue(empireIndex, out rewards))
		{
			rewards = new List<IDroppable>();
		}
		return rewards;
	}

	public void SetRewardFor(int empireIndex, List<IDroppable> rewards)
	{
		this.rewardsByEmpireIndex[empireIndex] = rewards ?? new List<IDroppable>();
	}

	/// <summary>
	/// Tells whether the garrison fights in the encounter (or, with includeExternals, watches it).
	/// </summary>
	public bool IsGarrisonInEncounter(GameEntityGUID garrisonGuid, bool includeExternals)
	{
		if (this.contenders.Any((Contender contender) => contender.GUID == garrisonGuid))
		{
			return true;
		}
		return includeExternals && this.ExternalArmies.Contains(garrisonGuid);
	}

	public bool IsInDeploymentPhase()
	{
		return this.encounterState == EncounterState.Deployment;
	}

	public bool IsInResolutionPhase()
	{
		return this.encounterState == EncounterState.BattleIsInProgress || this.encounterState == EncounterState.BattleIsReporting;
	}

	/// <summary>
	/// The targeting phase is on while the battle runs and a contender is still choosing targets.
	/// </summary>
	public bool IsInTargetingPhase()
	{
		return this.encounterState == EncounterState.BattleIsInProgress && this.contenders.Any((Contender contender) => contender.ContenderState == ContenderState.TargetingPhaseInProgress);
	}

	/// <summary>
	/// Tells whether one of the local player's contenders that take part in the battle is in the
	/// state.
	/// </summary>
	public bool IsPlayerInPhase(ContenderState contenderState)
	{
		return this.contenders.Any((Contender contender) => contender.IsTakingPartInBattle && contender.ContenderState == contenderState);
	}

	public void SetContenderState(Contender contender, ContenderState contenderState)
	{
		if (contender.ContenderState == contenderState)
		{
			return;
		}
		contender.ContenderState = contenderState;
		if (this.ContenderStateChange != null)
		{
			this.ContenderStateChange(this, new ContenderStateChangeEventArgs(contender, contenderState));
		}
	}

	public void SetContendersState(ContenderState contenderState)
	{
		for (int index = 0; index < this.contenders.Count; index++)
		{
			this.SetContenderState(this.contenders[index], contenderState);
		}
	}

	public void NotifyContenderUpdate(Contender contender)
	{
		if (this.ContenderUpdate != null)
		{
			this.ContenderUpdate(this, new ContenderUpdateEventArgs(contender));
		}
	}

	public void NotifyContenderDeploymentChange(Contender contender, Deployment deployment)
	{
		if (this.ContenderDeploymentChange != null)
		{
			this.ContenderDeploymentChange(this, new ContenderDeploymentChangeEventArgs(contender, deployment));
		}
	}

	public void NotifyDeploymentUpdate(RoundReport roundReport, bool immediateParsing)
	{
		if (this.DeploymentUpdate != null)
		{
			this.DeploymentUpdate(this, new RoundUpdateEventArgs(this, roundReport, immediateParsing));
		}
	}

	public void NotifyEncounterUnitSpawn(EncounterUnit encounterUnit)
	{
		if (this.EncounterUnitSpawn != null)
		{
			this.EncounterUnitSpawn(this, new EncounterUnitSpawnEventArgs(encounterUnit));
		}
	}

	public void NotifyRoundUpdate(RoundReport roundReport, bool immediateParsing)
	{
		if (this.RoundUpdate != null)
		{
			this.RoundUpdate(this, new RoundUpdateEventArgs(this, roundReport, immediateParsing));
		}
	}

	public void NotifyRoundEnd()
	{
		this.BattleRoundIndex++;
		if (this.RoundEnd != null)
		{
			this.RoundEnd(this, EventArgs.Empty);
		}
	}

	public void NotifyTargetingPhaseUpdate(RoundReport roundReport, double endTime)
	{
		this.TargetingPhaseTime = new Encounter.PhaseTime(Game.Time, endTime);
		if (this.TargetingPhaseUpdate != null)
		{
			this.TargetingPhaseUpdate(this, new TargetingPhaseStartEventArgs(this, roundReport, endTime));
		}
	}

	/// <summary>
	/// Writes each contender's last snapshot (phase, round) to the log.
	/// </summary>
	public void LogLastSnapShot()
	{
		for (int index = 0; index < this.contenders.Count; index++)
		{
			Contender contender = this.contenders[index];
			if (contender.ContenderSnapShots == null || contender.ContenderSnapShots.Count == 0)
			{
				continue;
			}
			ContenderSnapShot snapShot = contender.ContenderSnapShots[contender.ContenderSnapShots.Count - 1];
			Diagnostics.Log("[Encounter] {0}: contender {1} (group {2}), last snapshot at phase {3}, round {4}.", new object[]
			{
				this.GUID,
				contender.GUID,
				contender.Group,
				snapShot.Phase,
				snapShot.Round
			});
		}
	}

	/// <summary>
	/// An encounter stands in the world as its "Encounter" entity mapping gives it.
	/// </summary>
	public bool TryResolve(out string mappingName)
	{
		mappingName = "Encounter";
		return true;
	}

	/// <summary>
	/// Reports success while giving no interpreter context.
	/// </summary>
	public bool TryResolve(out InterpreterContext context)
	{
		context = null;
		return true;
	}

	public void Dispose()
	{
		for (int index = 0; index < this.contenders.Count; index++)
		{
			this.contenders[index].Dispose();
		}
		this.contenders.Clear();
		this.ExternalArmies.Clear();
		this.rewardsByEmpireIndex.Clear();
	}

	/// <summary>
	/// When a phase of the encounter starts and ends, in game time.
	/// </summary>
	public class PhaseTime
	{
		public PhaseTime()
		{
		}

		public PhaseTime(double startTime, double endTime)
		{
			this.StartTime = startTime;
			this.EndTime = endTime;
		}

		public double StartTime { get; set; }

		public double EndTime { get; set; }

		/// <summary>
		/// The length of the phase, in seconds of the game's clock.
		/// </summary>
		public double Duration
		{
			get
			{
				return this.EndTime - this.StartTime;
			}
		}
	}
}
