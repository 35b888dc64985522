/*
 * Runs an AI commander mission that sends one army to scout a target region named together with an
 * enemy empire. SetParameters supplies the enemy and the region. TryComputeArmyMissionParameter
 * then takes the region position farthest from the army and hands it to a "ScoutRegion" army
 * mission. Running checks completion first: the mission succeeds once the enemy's city in the
 * region is visible or the region is 95% explored. Success frees the army. Save and load store the
 * region and the enemy as indices, with -1 meaning none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_ScoutDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public Empire Enemy { get; set; }

	public float DEBUG_RatioOfExploration
	{
		// Returns 0 when the commander, its empire or the target region is missing, so it can be
		// read before SetParameters runs.
		get
		{
			Diagnostics.Assert(AIScheduler.Services != null);
			IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
			Diagnostics.Assert(worldAtlasAIHelper != null);
			if (this.Commander != null && this.RegionTarget != null && this.Commander.Empire != null)
			{
				return worldAtlasAIHelper.GetRegionExplorationRatio(this.Commander.Empire, this.RegionTarget);
			}
			return 0f;
		}
	}

	public List<int> ListOfRegionTarget { get; set; }

	public Region RegionTarget { get; set; }

	public AICommanderMission_ScoutDefault()
	{
		this.RegionTarget = null;
		this.Enemy = null;
		this.ListOfRegionTarget = null;
		this.SeasonToSwitchTo = Season.ReadOnlyWinter;
	}

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		if (this.RegionTarget != null)
		{
			return this.RegionTarget.Barycenter;
		}
		return WorldPosition.Invalid;
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
	}

	public override void Load()
	{
		base.Load();
	}

	public override void ReadXml(XmlReader reader)
	{
		// The attributes are read before base.ReadXml, the same order WriteXml writes them in. A
		// value of -1 is what WriteXml stores for a null target, and any non-negative value
		// indexes world.Regions directly.
		int regionTargetIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = null;
		if (regionTargetIndex > -1)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			Game game = gameService.Game as Game;
			World world = game.World;
			this.RegionTarget = world.Regions[regionTargetIndex];
			Diagnostics.Assert(this.RegionTarget != null);
		}
		int enemyEmpireIndex = reader.GetAttribute<int>("EnemyEmpireIndex");
		this.Enemy = null;
		if (enemyEmpireIndex >= 0)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			Game game = gameService.Game as Game;
			this.Enemy = game.Empires[enemyEmpireIndex];
			Diagnostics.Assert(this.Enemy != null);
		}
		base.ReadXml(reader);
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
		this.Enemy = null;
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		// A wrong count is only logged and execution continues. The 'as' casts leave Enemy or
		// RegionTarget null on a type mismatch, and TryComputeArmyMissionParameter then fails the
		// mission.
		if (parameters.Length != 2)
		{
			Diagnostics.LogError("[AICommanderMission_ScoutDefault] Wrong number of parameters {0}", new object[]
			{
				parameters.Length
			});
		}
		this.Enemy = (parameters[0] as Empire);
		this.RegionTarget = (parameters[1] as Region);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget == null) ? -1 : this.RegionTarget.Index);
		writer.WriteAttributeString<int>("EnemyEmpireIndex", (this.Enemy == null) ? -1 : this.Enemy.Index);
		base.WriteXml(writer);
	}

	protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
	{
		isMaxPower = false;
		perUnitTest = false;
		// The requirement is half of the region's maximum military power, with a floor of 1. For
		// example, 7 gives 3.5, while 1.2 gives 0.6, which is raised to 1.
		minMilitaryPower = this.intelligenceAIHelper.EvaluateMaxMilitaryPowerOfRegion(this.Commander.Empire, this.RegionTarget.Index) / 2f;
		minMilitaryPower = Math.Max(1f, minMilitaryPower);
	}

	protected override int GetNeededAvailabilityTime()
	{
		return 5;
	}

	protected override bool IsMissionCompleted()
	{
		// Seeing the enemy-owned city in the region ends the scouting early. Otherwise completion
		// falls back to an exploration ratio of at least 0.95.
		if (this.RegionTarget.City != null && this.RegionTarget.City.Empire == this.Enemy)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IVisibilityService visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
			Diagnostics.Assert(visibilityService != null);
			if (visibilityService.IsWorldPositionVisibleFor(this.RegionTarget.City.WorldPosition, this.Commander.Empire))
			{
				return true;
			}
		}
		Diagnostics.Assert(AIScheduler.Services != null);
		IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		Diagnostics.Assert(worldAtlasAIHelper != null);
		return worldAtlasAIHelper.IsRegionExplored(this.Commander.Empire, this.RegionTarget, 0.95f);
	}

	protected override void Running()
	{
		// Completion is checked before base.Running, so a finished mission sets Success without
		// doing the base per-tick work.
		if (this.IsMissionCompleted())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			return;
		}
		base.Running();
	}

	protected override void Success()
	{
		base.Success();
		// The army is released only after the base success handling has run.
		this.SetArmyFree();
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		// A missing enemy or region fails the mission outright. A missing army, by contrast,
		// returns false and leaves Completion unchanged.
		if (this.Enemy == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		if (this.RegionTarget == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		// Parameters are cleared before the army checks, so a false return never leaves stale
		// parameters from an earlier computation.
		this.ArmyMissionParameters.Clear();
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)
		{
			return false;
		}
		AIData_Army aidata = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aidata == null)
		{
			return false;
		}
		Diagnostics.Assert(aidata != null);
		Diagnostics.Assert(aidata.Army != null);
		WorldPosition worldPosition = aidata.Army.WorldPosition;
		WorldPosition targetPosition;
		if (this.TryGetNextUnknowPositioninRegion(worldPosition, out targetPosition))
		{
			List<object> missionParameters = new List<object>();
			missionParameters.Add(targetPosition);
			if (this.TryCreateArmyMission("ScoutRegion", missionParameters))
			{
				return true;
			}
		}
		else
		{
			// When no target position is found, the mission counts as a success. If creating the
			// army mission fails instead, the method returns false and Completion stays unchanged.
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
		}
		return false;
	}

	private bool TryGetNextUnknowPositioninRegion(WorldPosition initialPosition, out WorldPosition toReach)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(pathfindingService != null);
		Diagnostics.Assert(AIScheduler.Services != null);
		IWorldPositionEvaluationAIHelper worldPositionEvaluationAIHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		Diagnostics.Assert(worldPositionEvaluationAIHelper != null);
		IWorldAtlasAIHelper worldAtlasAIHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
		Diagnostics.Assert(worldAtlasAIHelper != null);
		WorldPosition farthestPosition = WorldPosition.Invalid;
		// The candidate is chosen from all of the region's positions as the one farthest from the
		// army's current position, with no filter on exploration at this step. farthestPosition
		// stays Invalid when no candidate is produced, which makes the method return false.
		worldPositionEvaluationAIHelper.ComputeFarestPositionInList(this.RegionTarget.WorldPositions, initialPosition, out farthestPosition);
		toReach = farthestPosition;
		return toReach != WorldPosition.Invalid;
	}
}
