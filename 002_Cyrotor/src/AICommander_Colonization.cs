using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The commander of a settler sent to found a city in a region (RegionIndex, the region of its
/// objective); its one mission takes the region as parameter.
/// </summary>
public class AICommander_Colonization : AICommanderWithObjective
{
	public AICommander_Colonization(ulong globalObjectiveID, int regionIndex) : base(AICommanderMissionDefinition.AICommanderCategory.Colonization, globalObjectiveID, regionIndex)
	{
		this.ListOfPosition = new WorldPosition[0];
	}

	public AICommander_Colonization() : base(AICommanderMissionDefinition.AICommanderCategory.Colonization, 0UL, -1)
	{
		this.ListOfPosition = new WorldPosition[0];
	}

	/// <summary>
	/// The land tiles of the region where the settler may found its city, best first: the nearest
	/// to the region's barycenter, so that the city reaches as much of its region as it can.
	/// Reckoned when the commander is initialized; empty while it has no region.
	/// </summary>
	public WorldPosition[] ListOfPosition { get; private set; }

	public override void Initialize()
	{
		base.Initialize();
		this.ListOfPosition = new WorldPosition[0];
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		if (game == null || game.World == null || base.RegionIndex < 0 || base.RegionIndex >= game.World.Regions.Length)
		{
			return;
		}
		IWorldPositionningService worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		Region region = game.World.Regions[base.RegionIndex];
		if (worldPositionningService == null || region.WorldPositions == null)
		{
			return;
		}
		List<WorldPosition> landPositions = region.WorldPositions.Where((WorldPosition position) => !worldPositionningService.IsWaterTile(position)).ToList();
		this.ListOfPosition = landPositions.OrderBy((WorldPosition position) => worldPositionningService.GetDistance(position, region.Barycenter)).ToArray();
	}

	/// <summary>
	/// A commander holds at most one colonization mission; none while it has no region.
	/// </summary>
	public override void PopulateMission()
	{
		if (base.Missions.Count > 0 || base.RegionIndex < 0)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService == null) ? null : (gameService.Game as Game);
		if (game == null || game.World == null || base.RegionIndex >= game.World.Regions.Length)
		{
			return;
		}
		base.PopulationFirstMissionFromCategory(base.Category.ToString(), new object[]
		{
			game.World.Regions[base.RegionIndex]
		});
	}
}
