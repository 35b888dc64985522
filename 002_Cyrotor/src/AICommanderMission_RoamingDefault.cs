/*
 * Drives one roaming army of a minor faction for its commander. Each tick, Running points the
 * roaming commander at the nearest army or city it can reach, then reacts to how the army's own
 * mission ended. When a new army mission is needed, TryComputeArmyMissionParameter picks a patrol
 * tile and creates a MinorFactionRoaming mission with it. While StayInRegion holds, that tile is
 * chosen in RegionTarget; otherwise it is a random passable tile within the army's sight.
 * RegionTarget and StayInRegion come from SetParameters or from the save, and Initialize must run
 * before the tile and target searches, because they use the services it fetches.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using Cyrotor.Xml.Serialization;

public class AICommanderMission_RoamingDefault : AICommanderMission_MinorEmpire, IXmlSerializable
{
	
	private IEndTurnService endTurnService;
	
	private IPathfindingService pathfindingService;
	
	private IWorldPositionEvaluationAIHelper worldPositionHelper;
	
	private IWorldPositionningService worldPositionningService;
	
	/// <summary>
	/// Scratch list for GetNearestTarget, cleared at the start of each call and in Release.
	/// </summary>
	private List<IWorldPositionable> targetList = new List<IWorldPositionable>();
	
	public AICommanderMission_RoamingDefault()
	{
		// A new mission stays in its region by default but has no region until SetParameters or
		// ReadXml gives one; TryGetArmyData fails the mission while RegionTarget is null.
		this.RegionTarget = null;
		this.StayInRegion = true;
	}
	
	public override void ReadXml(XmlReader reader)
	{
		// -1 stands for no region, as WriteXml writes it; any other value indexes World.Regions.
		// These attributes are read before base.ReadXml, in the same order WriteXml writes them
		// ahead of the base output.
		Int32 regionTargetIndex = reader.GetAttribute<Int32>("RegionTargetIndex");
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
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null);
		Diagnostics.Assert(AIScheduler.Services != null);
		this.worldPositionHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();
		Diagnostics.Assert(this.worldPositionHelper != null);
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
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
		if (parameters.Length != 2)
		{
			Diagnostics.LogError("[AICommanderMission_RoamingDefault] Wrong number of parameters {0}", new Object[]
			{
				parameters.Length
			});
		}
		// Expects two parameters: the region (null when the first is not a Region) and the
		// StayInRegion flag.
		this.RegionTarget = (parameters[0] as Region);
		this.StayInRegion = (Boolean)parameters[1];
	}
	
	protected override void Running()
	{
		// Without army data or an army mission there is nothing to lead, so the commander mission
		// is interrupted.
		AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (armyData == null || armyData.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		AICommander_Roaming roamingCommander = this.Commander as AICommander_Roaming;
		AIData_GameEntity currentTargetData = null;
		this.aiDataRepository.TryGetAIData(roamingCommander.CurrentTargetGUID, out currentTargetData);
		GameEntityGUID nearestTarget = this.GetNearestTarget(armyData.Army);
		// The commander's target changes only when it has none on record or the nearest target
		// differs from it; when nothing is found, GameEntityGUID.Zero is stored.
		if (currentTargetData == null || nearestTarget != currentTargetData.GameEntity.GUID)
		{
			roamingCommander.CurrentTargetGUID = nearestTarget;
		}
		switch (armyData.ArmyMission.Completion)
		{
		// The patrol tile was reached: the army mission is reset, and the commander mission
		// returns to Initializing instead of completing, so roaming never ends with success.
		case AIArmyMission.AIArmyMissionCompletion.Success:
			armyData.ArmyMission.Reset();
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (armyData.ArmyMission.ErrorCode)
			{
			// These failures leave the commander mission's completion unchanged; it stops ticking
			// and its army mission is reset.
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetLocked:
				this.State = TickableState.NoTick;
				armyData.ArmyMission.Reset();
				break;
			// No path: the army mission is not reset, but the commander mission returns to
			// Initializing and stops ticking.
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
				this.State = TickableState.NoTick;
				break;
			// Any other error fails the commander mission.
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
		// Parameters are cleared first, so a false return leaves none behind.
		this.ArmyMissionParameters.Clear();
		AIData_Army armyData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (armyData == null)
		{
			// An army whose data or entity is gone is dropped from this mission by zeroing its
			// GUID.
			this.AIDataArmyGUID = GameEntityGUID.Zero;
			return false;
		}
		if (armyData.Army == null)
		{
			this.AIDataArmyGUID = GameEntityGUID.Zero;
			return false;
		}
		WorldPosition worldPosition = armyData.Army.WorldPosition;
		Int32 lineOfSightVisionRange = armyData.Army.LineOfSightVisionRange;
		WorldPosition patrolPosition;
		Boolean foundPatrolPosition = !this.StayInRegion ? this.TryGetNextPatrolingInRange(worldPosition, lineOfSightVisionRange, out patrolPosition) : this.TryGetNextPatrolingPositionInRegion(worldPosition, out patrolPosition);
		if (foundPatrolPosition)
		{
			List<Object> missionParameters = new List<Object>();
			missionParameters.Add(patrolPosition);
			// The second parameter is the region index, or -1 when the army may leave its region.
			missionParameters.Add((!this.StayInRegion) ? -1 : this.RegionTarget.Index);
			Boolean missionCreated = base.TryCreateArmyMission("MinorFactionRoaming", missionParameters);
			if (missionCreated)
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
		// Candidates are the tiles of the circle of radius range around the army that a ground
		// unit can both stop on and pass through.
		WorldCircle worldCircle = new WorldCircle(initialPosition, range);
		List<WorldPosition> candidatePositions = new List<WorldPosition>(worldCircle.GetWorldPositions(this.worldPositionningService.World.WorldParameters));
		candidatePositions.RemoveAll((WorldPosition match) => !this.pathfindingService.IsTileStopableAndPassable(match, PathfindingMovementCapacity.Ground, PathfindingFlags.None));
		// With no such tile in sight, the first stoppable tile is taken, in stored order, from the
		// regions bordering the army's region, however far away it lies.
		if (candidatePositions.Count == 0)
		{
			Region region = this.worldPositionningService.GetRegion(initialPosition);
			for (Int32 i = 0; i < region.Borders.Length; i++)
			{
				Region neighbourRegion = this.worldPositionningService.GetRegion(region.Borders[i].NeighbourRegionIndex);
				for (Int32 j = 0; j < neighbourRegion.WorldPositions.Length; j++)
				{
					if (this.pathfindingService.IsTileStopableAndPassable(neighbourRegion.WorldPositions[j], PathfindingMovementCapacity.Ground, PathfindingFlags.None))
					{
						toReach = neighbourRegion.WorldPositions[j];
						return true;
					}
				}
			}
			toReach = WorldPosition.Invalid;
			return false;
		}
		// The pick is uniform over the candidates; if it lands on the start tile the call returns
		// false, and no mission is created this time.
		System.Random random = new System.Random();
		WorldPosition worldPosition = candidatePositions[random.Next(candidatePositions.Count)];
		toReach = worldPosition;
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
		// The helper's pick from RegionTarget's tiles, measured from the army's position, is used;
		// false when it is invalid or the army already stands on it.
		this.worldPositionHelper.ComputeFarestPositionInList(regionTarget.WorldPositions, initialPosition, out worldPosition);
		toReach = worldPosition;
		return toReach.IsValid && toReach != initialPosition;
	}
	
	private GameEntityGUID GetNearestTarget(Army army)
	{
		this.targetList.Clear();
		// The target search is limited to RegionTarget only while StayInRegion holds; otherwise -1
		// is passed.
		Int32 regionIndex = !this.StayInRegion ? -1 : this.RegionTarget.Index;
		if (this.worldPositionningService.TryGetListOfTargetInRange(army, -1, false, regionIndex, ref this.targetList))
		{
			// Only armies and cities count as targets.
			this.targetList.RemoveAll((IWorldPositionable match) => !(match is Army) && !(match is City));
			this.targetList.RemoveAll(delegate(IWorldPositionable match)
			{
				if (!(match is City))
				{
					return false;
				}
				// A city besieged by another empire is dropped; an unbesieged city (-1) or one
				// besieged by this army's own empire is kept.
				Int32 besiegingEmpireIndex = (match as City).BesiegingEmpireIndex;
				return besiegingEmpireIndex != -1 && besiegingEmpireIndex != army.Empire.Index;
			});
			// Sorted nearest first by distance to the army, so the loop below returns the nearest
			// target the army can reach.
			this.targetList.Sort((IWorldPositionable left, IWorldPositionable right) => this.worldPositionningService.GetDistance(left.WorldPosition, army.WorldPosition) - this.worldPositionningService.GetDistance(right.WorldPosition, army.WorldPosition));
			Boolean hasSeafaringUnits = army.HasSeafaringUnits();
			for (Int32 i = 0; i < this.targetList.Count; i++)
			{
				// A target on a water tile is skipped unless the army has seafaring units.
				if (hasSeafaringUnits || !this.worldPositionningService.IsWaterTile(this.targetList[i].WorldPosition))
				{
					// Armies and cities are read as Garrison to take their GUID.
					return (this.targetList[i] as Garrison).GUID;
				}
			}
		}
		return GameEntityGUID.Zero;
	}
}
