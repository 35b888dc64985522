/*
 * An army of a minor empire is sent to destroy TargetVillage through the army mission
 * "DestroyVillage". When StayInRegion is set, the mission is also given the region index of the
 * village. Pending moves straight to Running. Running succeeds as soon as the village has left the
 * repository, is not converted, or is pacified. Otherwise it follows the army mission as the city
 * attack does, except that any error outside the movement and path ones fails the mission. The
 * village GUID and StayInRegion are saved and loaded.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_MinorAttackVillage : AICommanderMission_MinorEmpire, IXmlSerializable
{

	private IEndTurnService endTurnService;
	
	public AICommanderMission_MinorAttackVillage()
	{
		this.TargetVillage = null;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		// A valid GUID that the repository no longer holds leaves gameEntity null, so
		// TargetVillage becomes null.
		GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (targetGUID.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(gameEntityRepositoryService != null);
			IGameEntity gameEntity;
			gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity);
			this.TargetVillage = (gameEntity as Village);
			Diagnostics.Assert(this.TargetVillage != null);
		}
		// StayInRegion is read whether or not a target was found.
		this.StayInRegion = reader.GetAttribute<bool>("StayInRegion");
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		// A missing village is written as GameEntityGUID.Zero.
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetVillage != null) ? this.TargetVillage.GUID : GameEntityGUID.Zero));
		writer.WriteAttributeString<bool>("StayInRegion", this.StayInRegion);
		base.WriteXml(writer);
	}
	
	/// <summary>
	/// When true, the army mission gets the village's region index. When false, it gets -1.
	/// </summary>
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
		// The second parameter must be a boxed bool: another type throws InvalidCastException, and
		// an array with fewer than two items throws.
		this.StayInRegion = (Boolean)parameters[1];
	}
	
	protected override void Pending()
	{
		// The mission becomes Running at once, but ticking stops, so the first Running call comes
		// on a later tick.
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
		this.State = TickableState.NoTick;
	}
	
	protected override void Running()
	{
		AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (armyData == null || armyData.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		Diagnostics.Assert(gameEntityRepositoryService != null);
		IGameEntity gameEntity;
		if (!gameEntityRepositoryService.TryGetValue(this.TargetVillage.GUID, out gameEntity))
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		// Only a converted village is a target: one that is not converted ends the mission with
		// success.
		Boolean hasBeenConverted = this.TargetVillage.HasBeenConverted;
		if (!hasBeenConverted)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		// A pacified village also ends the mission with success, even though it is still
		// converted.
		Boolean hasBeenPacified = this.TargetVillage.HasBeenPacified;
		if (hasBeenPacified)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		switch (armyData.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			// The village is still converted and not pacified after the army mission's success, so
			// the commander mission starts over from Initializing.
			armyData.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (armyData.ArmyMission.ErrorCode)
			{
			// These errors stop ticking and reset the army mission. The commander mission is not
			// failed.
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				armyData.ArmyMission.Reset();
				break;
			// Unlike the city attack, a siege is not looked at here: every other error fails the
			// mission.
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		case AIArmyMission.AIArmyMissionCompletion.Running:
			armyData.ArmyMission.Tick();
			break;
		}
	}
	
	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (armyData == null)
		{
			return false;
		}
		if (armyData.Army == null)
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		// With StayInRegion true and the village in region 7, the parameters are {village, 7}.
		// With StayInRegion false, they are {village, -1}.
		List<Object> missionParameters = new List<Object>
		{
			this.TargetVillage,
			this.StayInRegion ? worldPositionningService.GetRegionIndex(this.TargetVillage.WorldPosition) : -1
		};
		Boolean missionCreated = base.TryCreateArmyMission("DestroyVillage", missionParameters);
		if (missionCreated)
		{
			return true;
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		// Without a village the mission fails before any army is assigned to it.
		if (this.TargetVillage == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
}
