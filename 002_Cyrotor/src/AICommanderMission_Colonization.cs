using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The mission of a colonization commander: it asks for a settler, which goes to the best place of
/// the commander's region and founds a city there (the "ColonizeAt" army mission). The mission is
/// done once the empire holds the region; it fails when another empire takes the region first.
/// </summary>
public class AICommanderMission_Colonization : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public AICommanderMission_Colonization()
	{
		this.RegionTarget = null;
	}

	public Region RegionTarget { get; set; }

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		return (this.RegionTarget != null) ? this.RegionTarget.Barycenter : WorldPosition.Invalid;
	}

	public override void ReadXml(XmlReader reader)
	{
		int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
		IGameService gameService = Services.GetService<IGameService>();
		this.RegionTarget = (regionIndex > -1 && gameService != null && gameService.Game != null) ? ((Game)gameService.Game).World.Regions[regionIndex] : null;
		base.ReadXml(reader);
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.RegionTarget = (parameters.Length > 0) ? (parameters[0] as Region) : null;
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		base.WriteXml(writer);
	}

	/// <summary>
	/// A settler is asked for, whatever its power.
	/// </summary>
	protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
	{
		minMilitaryPower = 0f;
		isMaxPower = false;
		perUnitTest = false;
	}

	protected override int GetNeededAvailabilityTime()
	{
		return 5;
	}

	protected override bool IsMissionCompleted()
	{
		return this.RegionTarget != null && this.RegionTarget.City != null && this.RegionTarget.City.Empire == base.Commander.Empire;
	}

	/// <summary>
	/// A region another empire took first can't be colonized any more.
	/// </summary>
	protected override void Running()
	{
		if (this.RegionTarget == null || (this.RegionTarget.City != null && this.RegionTarget.City.Empire != base.Commander.Empire))
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return;
		}

		base.Running();
	}

	/// <summary>
	/// The settler goes to the first place of the commander's list that it can reach and stop on.
	/// </summary>
	protected override bool TryComputeArmyMissionParameter()
	{
		AICommander_Colonization commander = base.Commander as AICommander_Colonization;
		if (this.RegionTarget == null || commander == null || commander.ListOfPosition.Length == 0)
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}

		AIData_Army aiDataArmy;
		if (!this.AIDataArmyGUID.IsValid || !this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiDataArmy))
		{
			return false;
		}

		// The first place where the settler stands already, or where it may stop and no other army
		// stands.
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Army army = aiDataArmy.Army;
		int destination = System.Array.FindIndex(commander.ListOfPosition, (WorldPosition position) => position == army.WorldPosition || (worldPositionningService.GetArmyAtPosition(position) == null && pathfindingService.IsTileStopable(position, army, PathfindingFlags.IgnoreFogOfWar, null)));
		if (destination < 0)
		{
			return false;
		}

		base.ArmyMissionParameters.Clear();
		base.ArmyMissionParameters.Add(commander.ListOfPosition[destination]);
		return base.TryCreateArmyMission("ColonizeAt", new List<object>(base.ArmyMissionParameters));
	}
}
