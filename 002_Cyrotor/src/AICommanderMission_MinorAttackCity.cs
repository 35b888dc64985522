/*
 * An army of a minor empire is sent to attack TargetCity through the army mission "AttackCity",
 * which is given the city itself. The army is picked by the base class, which takes the free army
 * nearest to TargetPosition. Running then follows the army mission on each tick. On success the
 * army mission is reset and the commander mission goes back to Initializing. Movement and path
 * errors only pause it, and other errors fail it unless someone besieges the city. The mission
 * succeeds once the city's GUID is no longer in the entity repository, and the target is saved and
 * loaded by that GUID.
 */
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
		// The target is stored as its GUID. An invalid GUID, or one no longer found in the
		// repository, leaves TargetCity as it was.
		GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (targetGUID.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.Assert(gameEntityRepositoryService != null);
			IGameEntity target;
			if (gameEntityRepositoryService.TryGetValue(targetGUID, out target))
			{
				this.TargetCity = (target as City);
				Diagnostics.Assert(this.TargetCity != null);
			}
		}
		// The own attribute is read before the base class reads, in the same order in which
		// WriteXml writes them.
		base.ReadXml(reader);
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		// A missing target is written as GameEntityGUID.Zero.
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetCity != null) ? this.TargetCity.GUID : GameEntityGUID.Zero));
		base.WriteXml(writer);
	}
	
	public City TargetCity { get; set; }
	
	/// <summary>
	/// The base TryGetArmyData measures each army's distance to this position. Invalid makes it
	/// take the first free army instead.
	/// </summary>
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
		// The first parameter must be the city. Anything else leaves TargetCity null, and
		// TryGetArmyData then fails the mission. An empty array throws.
		this.TargetCity = (parameters[0] as City);
	}
	
	protected override void Running()
	{
		// Without an army, or without an army mission on it, the commander mission is interrupted.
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
		// A city that has left the entity repository counts as taken, so the mission succeeds.
		if (!gameEntityRepositoryService.TryGetValue(this.TargetCity.GUID, out gameEntity))
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		switch (armyData.ArmyMission.Completion)
		{
		// The city still stands after a finished attack, so the army mission is reset and the
		// commander mission returns to Initializing.
		case AIArmyMission.AIArmyMissionCompletion.Success:
			armyData.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (armyData.ArmyMission.ErrorCode)
			{
			// These errors are treated as a wait: ticking stops and the army mission is reset,
			// without changing Completion.
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				armyData.ArmyMission.Reset();
				break;
			default:
				// Any other error is also a wait while some empire, the own one included, besieges
				// the city. Otherwise the mission fails.
				Boolean condition = this.TargetCity != null && this.TargetCity.BesiegingEmpire != null;
				if (condition)
				{
					this.State = TickableState.NoTick;
					armyData.ArmyMission.Reset();
				}
				else
				{
					this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				}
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
		// No attack is set up while another empire besieges the city. A siege by the own empire,
		// or none, lets it go on. Completion is left unchanged.
		Boolean condition = this.TargetCity.BesiegingEmpire != null && this.TargetCity.BesiegingEmpire != this.Commander.Empire;
		if (condition)
		{
			return false;
		}
		List<Object> missionParameters = new List<Object>();
		missionParameters.Add(this.TargetCity);
		Boolean missionCreated = base.TryCreateArmyMission("AttackCity", missionParameters);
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
