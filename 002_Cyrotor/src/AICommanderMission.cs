using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// One mission of a commander, carried out by one army (AIDataArmyGUID). Each tick runs the step
/// of its completion: Initializing finds the army and gives it an army mission (a behaviour tree,
/// TryCreateArmyMission), Running ticks that army mission until it ends, Success and the failures
/// free the army. A mission that waits sets its State to NoTick until the next turn. A promoted
/// mission is active: the AI's tickable repository ticks it while its State asks for it.
/// </summary>
public abstract class AICommanderMission : ITickable, IXmlSerializable
{
	protected IAIDataRepositoryAIHelper aiDataRepository;

	protected AICommanderMission()
	{
		this.ArmyMissionParameters = new List<object>();
		this.AIDataArmyGUID = GameEntityGUID.Zero;
		this.InternalGUID = GameEntityGUID.Zero;
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
		this.State = TickableState.NeedTick;
	}

	public enum AICommanderMissionCompletion
	{
		Initializing,
		Pending,
		Running,
		Success,
		Fail,
		Interrupted,
		Cancelled
	}

	public GameEntityGUID AIDataArmyGUID { get; set; }

	/// <summary>
	/// The parameters of the army mission, filled by TryComputeArmyMissionParameter.
	/// </summary>
	public List<object> ArmyMissionParameters { get; private set; }

	public AICommander Commander { get; private set; }

	public AICommanderMission.AICommanderMissionCompletion Completion { get; set; }

	public GameEntityGUID InternalGUID { get; private set; }

	/// <summary>
	/// Whether the mission was promoted and is ticked by the tickable repository.
	/// </summary>
	public bool IsActive { get; set; }

	public AICommanderMissionDefinition MissionDefinition { get; private set; }

	/// <summary>
	/// How much this mission adds to the commander's will to pillage.
	/// </summary>
	public float PillageBoost { get; set; }

	/// <summary>
	/// The season on which the mission's army changes its plans (e.g. winter).
	/// </summary>
	public StaticString SeasonToSwitchTo { get; set; }

	public TickableState State { get; set; }

	public virtual WorldPosition TargetPosition
	{
		get
		{
			return this.GetTargetPositionForTheArmy();
		}
	}

	public virtual WorldPosition GetTargetPositionForTheArmy()
	{
		return WorldPosition.Invalid;
	}

	public virtual void Initialize(AICommander commander)
	{
		this.Commander = commander;
		this.aiDataRepository = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>() : null;
		if (this.InternalGUID == GameEntityGUID.Zero)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
			if (gameEntityRepositoryService != null)
			{
				this.InternalGUID = gameEntityRepositoryService.GenerateGUID();
			}
		}
	}

	/// <summary>
	/// Whether the goal of the mission is reached, whatever its army does.
	/// </summary>
	protected virtual bool IsMissionCompleted()
	{
		return false;
	}

	public virtual void Load()
	{
	}

	/// <summary>
	/// The commander makes this mission active: the tickable repository ticks it from now on.
	/// </summary>
	public virtual void Promote()
	{
		ITickableRepositoryAIHelper tickableRepository = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<ITickableRepositoryAIHelper>() : null;
		if (tickableRepository != null)
		{
			tickableRepository.Register(this);
		}

		this.IsActive = true;
		this.State = TickableState.NeedTick;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.InternalGUID = (GameEntityGUID)reader.GetAttribute<ulong>("InternalGUID");
		this.AIDataArmyGUID = (GameEntityGUID)reader.GetAttribute<ulong>("AIDataArmyGUID");
		this.Completion = (AICommanderMission.AICommanderMissionCompletion)reader.GetAttribute<int>("Completion");
		string definitionName = reader.GetAttribute("MissionDefinition");
		IDatabase<AICommanderMissionDefinition> database = Databases.GetDatabase<AICommanderMissionDefinition>(false);
		AICommanderMissionDefinition definition;
		if (!string.IsNullOrEmpty(definitionName) && database != null && database.TryGetValue(definitionName, out definition))
		{
			this.MissionDefinition = definition;
		}

		reader.ReadStartElement();
	}

	public virtual void Release()
	{
		ITickableRepositoryAIHelper tickableRepository = (AIScheduler.Services != null) ? AIScheduler.Services.GetService<ITickableRepositoryAIHelper>() : null;
		if (tickableRepository != null)
		{
			tickableRepository.Unregister(this);
		}

		this.IsActive = false;
		this.SetArmyFree();
		this.ArmyMissionParameters.Clear();
		this.Commander = null;
		this.aiDataRepository = null;
	}

	public virtual void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		this.MissionDefinition = missionDefinition;
	}

	/// <summary>
	/// Runs the step of the current completion; a mission that is over does nothing.
	/// </summary>
	public void Tick()
	{
		switch (this.Completion)
		{
		case AICommanderMission.AICommanderMissionCompletion.Initializing:
			this.Initializing();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Pending:
			this.Pending();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Running:
			if (this.IsMissionCompleted())
			{
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
				this.Success();
				break;
			}

			this.Running();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Success:
			this.Success();
			break;
		default:
			this.SetArmyFree();
			this.State = TickableState.NoTick;
			break;
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("InternalGUID", (ulong)this.InternalGUID);
		writer.WriteAttributeString<ulong>("AIDataArmyGUID", (ulong)this.AIDataArmyGUID);
		writer.WriteAttributeString<int>("Completion", (int)this.Completion);
		if (this.MissionDefinition != null)
		{
			writer.WriteAttributeString("MissionDefinition", (string)this.MissionDefinition.Name);
		}
	}

	/// <summary>
	/// The army of the mission is gone: the mission is interrupted.
	/// </summary>
	protected virtual void ArmyLost()
	{
		this.SetArmyFree();
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
	}

	/// <summary>
	/// Finds the army, computes the army mission's parameters and starts it; a mission without
	/// its army waits (Pending).
	/// </summary>
	protected virtual void Initializing()
	{
		if (!this.TryGetArmyData())
		{
			if (this.Completion == AICommanderMission.AICommanderMissionCompletion.Initializing)
			{
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Pending;
			}

			return;
		}

		if (this.TryComputeArmyMissionParameter())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
		}
		else
		{
			this.State = TickableState.NoTick;
		}
	}

	/// <summary>
	/// Waits for an army; once there is one, initializes again.
	/// </summary>
	protected virtual void Pending()
	{
		if (this.TryGetArmyData())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			return;
		}

		this.State = TickableState.NoTick;
	}

	/// <summary>
	/// What the mission becomes when its army mission fails with this error: a move that could not
	/// be made this turn (no path, no movement left, the target locked by another) is tried again
	/// next turn, any other error fails the mission.
	/// </summary>
	protected virtual AICommanderMission.AICommanderMissionCompletion GetCompletionFor(AIArmyMission.AIArmyMissionErrorCode errorCode, out TickableState tickableState)
	{
		switch (errorCode)
		{
		case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
		case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
		case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
		case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
		case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
			tickableState = TickableState.NoTick;
			return AICommanderMission.AICommanderMissionCompletion.Running;
		default:
			tickableState = this.State;
			return AICommanderMission.AICommanderMissionCompletion.Fail;
		}
	}

	/// <summary>
	/// What the mission becomes when its army mission succeeds: it starts over (Initializing).
	/// </summary>
	protected virtual AICommanderMission.AICommanderMissionCompletion GetCompletionWhenSuccess(AIData_Army armyData, out TickableState tickableState)
	{
		tickableState = TickableState.NeedTick;
		return AICommanderMission.AICommanderMissionCompletion.Initializing;
	}

	/// <summary>
	/// Ticks the army mission; once it ends, GetCompletionWhenSuccess or GetCompletionFor say what
	/// the mission becomes. An army mission to try again is reset.
	/// </summary>
	protected virtual void Running()
	{
		AIData_Army aiDataArmy = (this.aiDataRepository != null) ? this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID) : null;
		if (aiDataArmy == null || aiDataArmy.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}

		TickableState tickableState;
		switch (aiDataArmy.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aiDataArmy.ArmyMission.Reset();
			this.Completion = this.GetCompletionWhenSuccess(aiDataArmy, out tickableState);
			this.State = tickableState;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			this.Completion = this.GetCompletionFor(aiDataArmy.ArmyMission.ErrorCode, out tickableState);
			this.State = tickableState;
			if (this.Completion == AICommanderMission.AICommanderMissionCompletion.Running)
			{
				aiDataArmy.ArmyMission.Reset();
			}

			break;
		default:
			aiDataArmy.ArmyMission.Tick();
			break;
		}
	}

	/// <summary>
	/// The army a quest gives the mission (its quest army); null leaves the mission without one.
	/// </summary>
	protected void QuestSetArmy(Army army)
	{
		this.AIDataArmyGUID = (army != null) ? army.GUID : GameEntityGUID.Zero;
	}

	/// <summary>
	/// Frees the army of its missions.
	/// </summary>
	protected void SetArmyFree()
	{
		if (this.aiDataRepository != null && this.AIDataArmyGUID.IsValid)
		{
			AIData_Army aiDataArmy;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiDataArmy) && aiDataArmy.CommanderMission == this)
			{
				if (aiDataArmy.ArmyMission != null)
				{
					aiDataArmy.ArmyMission.Release();
					aiDataArmy.ArmyMission = null;
				}

				aiDataArmy.CommanderMission = null;
			}
		}

		this.AIDataArmyGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// The mission is done: its army is freed.
	/// </summary>
	protected virtual void Success()
	{
		this.SetArmyFree();
		this.State = TickableState.NoTick;
	}

	/// <summary>
	/// Fills ArmyMissionParameters and starts the army mission; false when it can't start yet.
	/// </summary>
	protected abstract bool TryComputeArmyMissionParameter();

	/// <summary>
	/// Gives the army the army mission of that name (an AIArmyMissionDefinition) with these
	/// parameters, and binds the army to this mission.
	/// </summary>
	protected bool TryCreateArmyMission(string missionName, List<object> parameters)
	{
		AIData_Army aiDataArmy = (this.aiDataRepository != null) ? this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID) : null;
		if (aiDataArmy == null || aiDataArmy.Army == null)
		{
			return false;
		}

		IDatabase<AIArmyMissionDefinition> database = Databases.GetDatabase<AIArmyMissionDefinition>(false);
		AIArmyMissionDefinition definition;
		if (database == null || !database.TryGetValue(missionName, out definition))
		{
			Diagnostics.LogError("No army mission named '{0}'.", missionName);
			return false;
		}

		if (aiDataArmy.ArmyMission != null)
		{
			aiDataArmy.ArmyMission.Release();
		}

		aiDataArmy.ArmyMission = new AIArmyMission(definition, this.Commander, aiDataArmy.Army, parameters);
		aiDataArmy.CommanderMission = this;
		return aiDataArmy.ArmyMission.Initialize();
	}

	/// <summary>
	/// Whether the mission's army is known to the AI data.
	/// </summary>
	protected virtual bool TryGetArmyData()
	{
		AIData_Army aiDataArmy;
		return this.aiDataRepository != null && this.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiDataArmy) && aiDataArmy.Army != null;
	}
}
