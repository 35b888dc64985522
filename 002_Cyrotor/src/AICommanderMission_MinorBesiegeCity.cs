/*
 * An army of a minor empire besieges TargetCity through the army mission "MinorOnlyBesiegeCity",
 * which is given the city. Pending moves straight to Running. Running fails when the city has no
 * AI data, and it is interrupted when the army or its army mission is gone. On the army mission's
 * success it is reset, the commander mission goes back to Initializing and ticking stops. Being
 * already besieged and movement or path errors are waits, and other errors fail the mission. The
 * city is saved and loaded by GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_MinorBesiegeCity : AICommanderMission_MinorEmpire, IXmlSerializable
{
	
	public AICommanderMission_MinorBesiegeCity()
	{
		this.TargetCity = null;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		// An unknown GUID leaves gameEntity null, so TargetCity becomes null, and TryGetArmyData
		// later fails the mission.
		GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (targetGUID.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(gameEntityRepositoryService != null);
			IGameEntity gameEntity;
			gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity);
			this.TargetCity = (gameEntity as City);
		}
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		// A missing city is written as GameEntityGUID.Zero.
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
		// The first parameter must be the city. Anything else leaves TargetCity null, and an empty
		// array throws.
		this.TargetCity = (parameters[0] as City);
	}
	
	protected override void ArmyLost()
	{
		base.ArmyLost();
	}
	
	protected override void Pending()
	{
		// The mission becomes Running at once, with ticking stopped until a later tick.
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
		// The city is checked in the AI data repository, not the entity repository. A city without
		// AI data ends in Fail, where the attack missions end in Success.
		AIData_City cityData = this.aiDataRepository.GetAIData<AIData_City>(this.TargetCity.GUID);
		if (cityData == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return;
		}
		switch (armyData.ArmyMission.Completion)
		{
		// Unlike MinorAttackCity, success here also stops ticking after sending the commander
		// mission back to Initializing.
		case AIArmyMission.AIArmyMissionCompletion.Success:
			armyData.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			base.State = TickableState.NoTick;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (armyData.ArmyMission.ErrorCode)
			{
			// TargetBesieging is a wait like the movement and path errors: ticking stops, the army
			// mission is reset, and Completion is kept.
			case AIArmyMission.AIArmyMissionErrorCode.TargetBesieging:
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				armyData.ArmyMission.Reset();
				break;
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
		List<Object> missionParameters = new List<Object>();
		missionParameters.Add(this.TargetCity);
		// Unlike AttackCity, no check on who besieges the city is made before the army mission is
		// created.
		Boolean missionCreated = base.TryCreateArmyMission("MinorOnlyBesiegeCity", missionParameters);
		if (missionCreated)
		{
			return true;
		}
		return false;
	}
	
	protected override bool TryGetArmyData()
	{
		// Without a target the mission fails before any army is assigned to it.
		if (this.TargetCity == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryGetArmyData();
	}
}
