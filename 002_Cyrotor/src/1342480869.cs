using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_MinorAttackCity : AICommanderMission_MinorEmpire, IXmlSerializable
{

	private IEndTurnService endTurnService;
	
	public AICommanderMission_MinorAttackCity()
	{
		this.TargetCity = null;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		// Zero marks "no target" in the save, so no lookup is made. An invalid GUID leaves
		// TargetCity null, and TryGetArmyData then fails the mission.
		GameEntityGUID attribute = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (attribute.IsValid)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(service2 != null);
			IGameEntity target;
			if (service2.TryGetValue(attribute, out target))
			{
				this.TargetCity = (target as City);
				Diagnostics.Assert(this.TargetCity != null);
			}
		}
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetCity != null) ? this.TargetCity.GUID : GameEntityGUID.Zero));
		base.WriteXml(writer);
	}
	
	public City TargetCity { get; set; }
	
	public override WorldPosition TargetPosition
	{
		get
		{
			if (this.TargetCity == null)
			{
				return WorldPosition.Invalid;
			}
			return this.TargetCity.WorldPosition;
		}
	}
	
	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService == null)
		{
			Diagnostics.Log("Failed to retrieve the end turn service.");
		}
	}
	
	public override void Release()
	{
		base.Release();
		this.TargetCity = null;
	}
	
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.TargetCity = (parameters[0] as City);
	}
	
	protected override void Running()
	{
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null || aidata_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(service2 != null);
		IGameEntity gameEntity;
		// A target that has left the entity repository counts as success, for example when the
		// city was destroyed. Running assumes TargetCity is not null here.
		if (!service2.TryGetValue(this.TargetCity.GUID, out gameEntity))
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		switch (aidata_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aidata_Army.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aidata_Army.ArmyMission.ErrorCode)
			{
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				// These failures are treated as temporary. The army mission is reset and this
				// mission pauses, so it is tried again later instead of failing.
				this.State = TickableState.NoTick;
				aidata_Army.ArmyMission.Reset();
				break;
			default:
				// A failure that matches none of the listed codes is still retried while any
				// empire besieges the target city, and only fails otherwise.
				Boolean condition = this.TargetCity != null && this.TargetCity.BesiegingEmpire != null;
				if (condition)
				{
					this.State = TickableState.NoTick;
					aidata_Army.ArmyMission.Reset();
				}
				else
				{
					this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				}
				break;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aidata_Army.ArmyMission.Tick();
			break;
		}
	}
	
	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null)
		{
			return false;
		}
		if (aidata_Army.Army == null)
		{
			return false;
		}
		// Holds off while a different empire is besieging the city. A siege by this commander's
		// own empire does not block the attack.
		Boolean condition = this.TargetCity.BesiegingEmpire != null && this.TargetCity.BesiegingEmpire != this.Commander.Empire;
		if (condition)
		{
			return false;
		}
		List<Object> list = new List<Object>();
		list.Add(this.TargetCity);
		Boolean flag = base.TryCreateArmyMission("AttackCity", list);
		if (flag)
		{
			return true;
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		if (this.TargetCity == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
}

public class AICommanderMission_MinorAttackVillage : AICommanderMission_MinorEmpire, IXmlSerializable
{

	private IEndTurnService endTurnService;
	
	public AICommanderMission_MinorAttackVillage()
	{
		this.TargetVillage = null;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		GameEntityGUID attribute = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (attribute.IsValid)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(service2 != null);
			IGameEntity gameEntity;
			service2.TryGetValue(attribute, out gameEntity);
			this.TargetVillage = (gameEntity as Village);
			Diagnostics.Assert(this.TargetVillage != null);
		}
		// StayInRegion is read whether or not a target was found, and it must match the attribute
		// written in WriteXml.
		this.StayInRegion = reader.GetAttribute<bool>("StayInRegion");
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetVillage != null) ? this.TargetVillage.GUID : GameEntityGUID.Zero));
		writer.WriteAttributeString<bool>("StayInRegion", this.StayInRegion);
		base.WriteXml(writer);
	}
	
	public bool StayInRegion { get; set; }
	
	public Village TargetVillage { get; set; }
	
	public override WorldPosition TargetPosition
	{
		get
		{
			if (this.TargetVillage == null)
			{
				return WorldPosition.Invalid;
			}
			return this.TargetVillage.WorldPosition;
		}
	}
	
	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService == null)
		{
			Diagnostics.Log("Failed to retrieve the end turn service.");
		}
	}
	
	public override void Release()
	{
		base.Release();
		this.TargetVillage = null;
	}
	
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.TargetVillage = (parameters[0] as Village);
		// Expects a boxed bool in the second parameter. Any other type throws.
		this.StayInRegion = (Boolean)parameters[1];
	}
	
	protected override void Pending()
	{
		// Skips the pending wait and goes straight to Running.
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
		this.State = TickableState.NoTick;
	}
	
	protected override void Running()
	{
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null || aidata_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(service2 != null);
		IGameEntity gameEntity;
		// A village gone from the repository, one that was never converted, or one already
		// pacified counts as done. Only a converted, unpacified village keeps the mission going.
		if (!service2.TryGetValue(this.TargetVillage.GUID, out gameEntity))
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		Boolean hasBeenConverted = this.TargetVillage.HasBeenConverted;
		if (!hasBeenConverted)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		Boolean hasBeenPacified = this.TargetVillage.HasBeenPacified;
		if (hasBeenPacified)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		switch (aidata_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aidata_Army.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aidata_Army.ArmyMission.ErrorCode)
			{
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				aidata_Army.ArmyMission.Reset();
				break;
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aidata_Army.ArmyMission.Tick();
			break;
		}
	}
	
	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null)
		{
			return false;
		}
		if (aidata_Army.Army == null)
		{
			return false;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IWorldPositionningService service2 = service.Game.Services.GetService<IWorldPositionningService>();
		List<Object> arg = new List<Object>
		{
			this.TargetVillage,
			this.StayInRegion ? service2.GetRegionIndex(this.TargetVillage.WorldPosition) : -1
		};
		Boolean flag = base.TryCreateArmyMission("DestroyVillage", arg);
		if (flag)
		{
			return true;
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		if (this.TargetVillage == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
}

public class AICommanderMission_MinorBesiegeCity : AICommanderMission_MinorEmpire, IXmlSerializable
{
	
	public AICommanderMission_MinorBesiegeCity()
	{
		this.TargetCity = null;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		GameEntityGUID attribute = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (attribute.IsValid)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			IGameEntityRepositoryService service2 = service.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(service2 != null);
			IGameEntity gameEntity;
			service2.TryGetValue(attribute, out gameEntity);
			this.TargetCity = (gameEntity as City);
		}
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetCity != null) ? this.TargetCity.GUID : GameEntityGUID.Zero));
		base.WriteXml(writer);
	}
	
	public City TargetCity { get; set; }
	
	public override WorldPosition TargetPosition
	{
		get
		{
			if (this.TargetCity == null)
			{
				return WorldPosition.Invalid;
			}
			return this.TargetCity.WorldPosition;
		}
	}
	
	public override void Release()
	{
		base.Release();
		this.TargetCity = null;
	}
	
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.TargetCity = (parameters[0] as City);
	}
	
	protected override void ArmyLost()
	{
		base.ArmyLost();
	}
	
	protected override void Pending()
	{
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
		this.State = TickableState.NoTick;
	}
	
	protected override void Running()
	{
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null || aidata_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		// Without AI data for the target city, the siege mission fails.
		AIData_City aidata_City = this.aiDataRepository.GetAIData<AIData_City>(this.TargetCity.GUID);
		if (aidata_City == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return;
		}
		switch (aidata_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aidata_Army.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			// After a finished army mission, the mission returns to Initializing and also stops
			// ticking for now.
			base.State = TickableState.NoTick;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aidata_Army.ArmyMission.ErrorCode)
			{
			// A target that is already being besieged is treated as a passing failure here and
			// retried on a later tick. It does not fail the mission.
			case AIArmyMission.AIArmyMissionErrorCode.TargetBesieging:
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				aidata_Army.ArmyMission.Reset();
				break;
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aidata_Army.ArmyMission.Tick();
			break;
		}
	}
	
	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null)
		{
			return false;
		}
		if (aidata_Army.Army == null)
		{
			return false;
		}
		List<Object> list = new List<Object>();
		list.Add(this.TargetCity);
		Boolean flag = base.TryCreateArmyMission("MinorOnlyBesiegeCity", list);
		if (flag)
		{
			return true;
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		if (this.TargetCity == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
}

public abstract class AICommanderMission_MinorEmpire : AICommanderMission
{
	
	protected AICommanderMission_MinorEmpire()
	{
	}
	
	public abstract WorldPosition TargetPosition { get; }
	
	/// <summary>
	/// Keeps the army already assigned while the base lookup still finds it. Otherwise it claims a
	/// free army of this empire, one with no commander mission.
	/// </summary>
	protected override bool TryGetArmyData()
	{
		if (this.AIDataArmyGUID.IsValid && base.TryGetArmyData())
		{
			return true;
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		IWorldPositionningService service2 = service.Game.Services.GetService<IWorldPositionningService>();
		DepartmentOfDefense agency = this.Commander.Empire.GetAgency<DepartmentOfDefense>();
		// Starts at float.MaxValue so the first free army measured always becomes the best so far.
		Single num = 3.40282347E+38f;
		GameEntityGUID zero = GameEntityGUID.Zero;
		AIData_Army aidata_Army2 = null;
		for (Int32 i = 0; i < agency.Armies.Count; i++)
		{
			AIData_Army aidata_Army;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(agency.Armies[i].GUID, out aidata_Army) && aidata_Army.CommanderMission == null)
			{
				// With a valid target, the nearest free army wins. With no target, as in roaming,
				// the first free army is taken.
				if (this.TargetPosition.IsValid)
				{
					Single distance = service2.GetDistance(agency.Armies[i].WorldPosition, this.TargetPosition);
					if (distance < num)
					{
						num = distance;
						zero = agency.Armies[i].GUID;
						aidata_Army2 = aidata_Army;
					}
				}
				else
				{
					zero = agency.Armies[i].GUID;
					aidata_Army2 = aidata_Army;
					break;
				}
			}
		}
		// Zero means no free army was found, and the mission stays without an army.
		if (zero != GameEntityGUID.Zero)
		{
			aidata_Army2.AssignCommanderMission(this);
			this.AIDataArmyGUID = zero;
			return true;
		}
		return false;
	}
}

public class AICommanderMission_RoamingDefault : AICommanderMission_MinorEmpire, IXmlSerializable
{
	
	private IEndTurnService endTurnService;
	
	private IPathfindingService pathfindingService;
	
	private IWorldPositionEvaluationAIHelper worldPositionHelper;
	
	private IWorldPositionningService worldPositionningService;
	
	private List<IWorldPositionable> targetList = new List<IWorldPositionable>();
	
	public AICommanderMission_RoamingDefault()
	{
		this.RegionTarget = null;
		this.StayInRegion = true;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		// -1 marks "no region" in the save. Any other value indexes world.Regions directly.
		Int32 attribute = reader.GetAttribute<Int32>("RegionTargetIndex");
		this.RegionTarget = null;
		if (attribute > -1)
		{
			IGameService service = Services.GetService<IGameService>();
			Diagnostics.Assert(service != null);
			Game game = service.Game as Game;
			World world = game.World;
			this.RegionTarget = world.Regions[attribute];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		this.StayInRegion = reader.GetAttribute<Boolean>("StayInRegion");
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<Int32>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		writer.WriteAttributeString<Boolean>("StayInRegion", this.StayInRegion);
		base.WriteXml(writer);
	}
	
	public Region RegionTarget { get; set; }
	
	public override WorldPosition TargetPosition
	{
		get
		{
			return WorldPosition.Invalid;
		}
	}
	
	public Boolean StayInRegion { get; set; }
	
	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService == null)
		{
			Diagnostics.LogError("Failed to retrieve the end turn service.");
		}
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null);
		Diagnostics.Assert(AIScheduler.Services != null);
		this.worldPositionHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		Diagnostics.Assert(this.worldPositionHelper != null);
		this.pathfindingService = service.Game.Services.GetService<IPathfindingService>();
	}
	
	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
		this.worldPositionningService = null;
		this.worldPositionHelper = null;
		this.pathfindingService = null;
		this.targetList.Clear();
	}
	
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		// Only logs on a wrong parameter count. Fewer than two parameters still throws on the
		// reads below.
		if (parameters.Length != 2)
		{
			Diagnostics.LogError("[AICommanderMission_RoamingDefault] Wrong number of parameters {0}", new Object[]
			{
				parameters.Length
			});
		}
		this.RegionTarget = (parameters[0] as Region);
		this.StayInRegion = (Boolean)parameters[1];
	}
	
	protected override void Running()
	{
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null || aidata_Army.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		AICommander_Roaming aicommander_Roaming = this.Commander as AICommander_Roaming;
		AIData_GameEntity aidata_GameEntity = null;
		// The commander is assumed to be an AICommander_Roaming. Any other commander type makes
		// this a null dereference.
		this.aiDataRepository.TryGetAIData(aicommander_Roaming.CurrentTargetGUID, out aidata_GameEntity);
		GameEntityGUID nearestTarget = this.GetNearestTarget(aidata_Army.Army);
		// Updates the commander's current target only when it has no known target or the nearest
		// target has changed. The result can be GameEntityGUID.Zero when nothing suitable is in
		// range.
		if (aidata_GameEntity == null || nearestTarget != aidata_GameEntity.GameEntity.GUID)
		{
			aicommander_Roaming.CurrentTargetGUID = nearestTarget;
		}
		switch (aidata_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aidata_Army.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aidata_Army.ArmyMission.ErrorCode)
			{
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				aidata_Army.ArmyMission.Reset();
				break;
			// Unlike the other failures, a missing path sends the mission back to Initializing, so
			// a new patrol position is computed rather than the same move retried.
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
				this.State = TickableState.NoTick;
				break;
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aidata_Army.ArmyMission.Tick();
			break;
		}
	}
	
	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aidata_Army = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata_Army == null)
		{
			// Drops the army GUID when its AI data or army is gone, so TryGetArmyData searches for
			// a new free army instead of retrying the dead one.
			this.AIDataArmyGUID = GameEntityGUID.Zero;
			return false;
		}
		if (aidata_Army.Army == null)
		{
			this.AIDataArmyGUID = GameEntityGUID.Zero;
			return false;
		}
		WorldPosition worldPosition = aidata_Army.Army.WorldPosition;
		Int32 lineOfSightVisionRange = aidata_Army.Army.LineOfSightVisionRange;
		WorldPosition worldPosition2;
		// Outside a region it roams within line-of-sight range of the army. Inside a region it
		// heads for the region's farthest tile.
		Boolean flag = !this.StayInRegion ? this.TryGetNextPatrolingInRange(worldPosition, lineOfSightVisionRange, out worldPosition2) : this.TryGetNextPatrolingPositionInRegion(worldPosition, out worldPosition2);
		if (flag)
		{
			List<Object> list = new List<Object>();
			list.Add(worldPosition2);
			// -1 lets the roaming army mission leave the region, and any other value is the region
			// it stays in.
			list.Add((!this.StayInRegion) ? -1 : this.RegionTarget.Index);
			Boolean flag2 = base.TryCreateArmyMission("MinorFactionRoaming", list);
			if (flag2)
			{
				return true;
			}
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		if (this.RegionTarget == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
	
	protected Boolean TryGetNextPatrolingInRange(WorldPosition initialPosition, Int32 range, out WorldPosition toReach)
	{
		WorldCircle worldCircle = new WorldCircle(initialPosition, range);
		List<WorldPosition> list = new List<WorldPosition>(worldCircle.GetWorldPositions(this.worldPositionningService.World.WorldParameters));
		// Keeps only the tiles a ground unit can stop on and pass through.
		list.RemoveAll((WorldPosition match) => !this.pathfindingService.IsTileStopableAndPassable(match, PathfindingMovementCapacity.Ground, PathfindingFlags.None));
		// When no tile inside the vision circle is usable, this falls back to the first usable
		// tile of any region bordering the current one. The regions and tiles are scanned in array
		// order, not by distance.
		if (list.Count == 0)
		{
			Region region = this.worldPositionningService.GetRegion(initialPosition);
			for (Int32 i = 0; i < region.Borders.Length; i++)
			{
				Region region2 = this.worldPositionningService.GetRegion(region.Borders[i].NeighbourRegionIndex);
				for (Int32 j = 0; j < region2.WorldPositions.Length; j++)
				{
					if (this.pathfindingService.IsTileStopableAndPassable(region2.WorldPositions[j], PathfindingMovementCapacity.Ground, PathfindingFlags.None))
					{
						toReach = region2.WorldPositions[j];
						return true;
					}
				}
			}
			toReach = WorldPosition.Invalid;
			return false;
		}
		// Picks one of the usable tiles at random. A new System.Random is seeded from the clock on
		// each call, so calls made close together may pick the same tile.
		System.Random random = new System.Random();
		WorldPosition worldPosition = list[random.Next(list.Count)];
		toReach = worldPosition;
		// Reports failure when the chosen tile is the one the army already stands on, so no
		// mission is created to move it zero tiles.
		return toReach.IsValid && toReach != initialPosition;
	}
	
	protected Boolean TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)
	{
		if (this.RegionTarget == null)
		{
			toReach = WorldPosition.Invalid;
			return false;
		}
		Region regionTarget = this.RegionTarget;
		WorldPosition worldPosition = WorldPosition.Invalid;
		// Aims for the tile of the target region that lies farthest from the army, so each patrol
		// leg crosses the region. Failure is reported when the helper leaves the position invalid
		// or returns the army's own tile.
		this.worldPositionHelper.ComputeFarestPositionInList(regionTarget.WorldPositions, initialPosition, out worldPosition);
		toReach = worldPosition;
		return toReach.IsValid && toReach != initialPosition;
	}
	
	private GameEntityGUID GetNearestTarget(Army army)
	{
		this.targetList.Clear();
		// Needs a RegionTarget whenever StayInRegion is true. TryGetArmyData fails the mission
		// first when RegionTarget is null.
		Int32 regionIndex = !this.StayInRegion ? -1 : this.RegionTarget.Index;
		// Region index -1 asks for targets anywhere, and any other value limits the search to that
		// region. This follows StayInRegion.
		if (this.worldPositionningService.TryGetListOfTargetInRange(army, -1, false, regionIndex, ref this.targetList))
		{
			this.targetList.RemoveAll((IWorldPositionable match) => !(match is Army) && !(match is City));
			// Drops cities that another empire is besieging. A city besieged by this army's own
			// empire, or by nobody (index -1), stays in the list.
			this.targetList.RemoveAll(delegate(IWorldPositionable match)
			{
				if (!(match is City))
				{
					return false;
				}
				Int32 besiegingEmpireIndex = (match as City).BesiegingEmpireIndex;
				return besiegingEmpireIndex != -1 && besiegingEmpireIndex != army.Empire.Index;
			});
			// Sorts nearest first. GetDistance is subtracted, so the comparison result can go
			// negative; a target 3 tiles away sorts ahead of one 7 tiles away because 3 - 7 < 0.
			this.targetList.Sort((IWorldPositionable left, IWorldPositionable right) => this.worldPositionningService.GetDistance(left.WorldPosition, army.WorldPosition) - this.worldPositionningService.GetDistance(right.WorldPosition, army.WorldPosition));
			Boolean flag = army.HasSeafaringUnits();
			for (Int32 i = 0; i < this.targetList.Count; i++)
			{
				// An army with seafaring units may take a target on water. Otherwise the nearest
				// target on land is returned, even when a nearer one sits on water.
				if (flag || !this.worldPositionningService.IsWaterTile(this.targetList[i].WorldPosition))
				{
					// Only Army and City entries survive the filters above, and both are cast to
					// Garrison here to read the GUID.
					return (this.targetList[i] as Garrison).GUID;
				}
			}
		}
		return GameEntityGUID.Zero;
	}
}
