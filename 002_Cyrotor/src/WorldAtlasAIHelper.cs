/*
 * Keeps an AI view of every region for every empire and answers the AI's questions about regions,
 * continents, borders and exploration. Initialize resolves the game services and builds two arrays
 * indexed like Game.Empires: one AIRegionData per region for each empire, and one AISafetyData per
 * empire. UpdateRegionData, run from Load and RunAIThread, rewrites that data in place
 * (exploration, ownership, distances, borders, villages, safe and unsafe regions) and calls
 * NeedToRecomputePathes so paths are rebuilt by UpdateRegionDataPathes. The connectivity queries
 * share one breadth-first search over region borders, seeded from the empire's cities and armies
 * and filtered by a predicate. The AI parameters of a region are looked up by the name of its main
 * biome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The AI helper over the map's regions: for each empire, one AIRegionData a region (how much of
/// it the empire explored, who holds it, its borders, the paths to it), refreshed at the start of
/// each AI turn and when the game is loaded; and the empire's safety data (the regions its armies
/// had better go round). A region counts as connected to an empire when it can be reached by land
/// from a region where the empire has a city or an army.
/// </summary>
public class WorldAtlasAIHelper : AIHelper, IWorldAtlasAIHelper, IService
{
	/// <summary>
	/// AI parameter entries keyed by biome name, read by GetAIParameters, which checks this for
	/// null.
	/// </summary>
	private IDatabase<AIParameterDatatableElement> aiParameterDatabase;

	/// <summary>
	/// Converter entries keyed by AI parameter name, read by GetAIParameterConverters, which checks
	/// this for null.
	/// </summary>
	private IDatabase<AIParameterConverter> aiParameterConverterDatabase;

	private IWorldPositionningService worldPositionningService;

	private IVisibilityService visibilityService;

	private IPathfindingService pathfindingService;

	private World world;

	/// <summary>
	/// Indexed [empire index][region index]; Initialize fills it by position in Regions while
	/// lookups use Region.Index, so each region's Index must equal its position in World.Regions.
	/// </summary>
	private AIRegionData[][] regionDataByEmpire;

	/// <summary>
	/// One entry per empire, same index as Game.Empires; the safe and unsafe region sets are
	/// rebuilt by UpdateRegionData, and SafePathfindingContext feeds the safe path search.
	/// </summary>
	private AISafetyData[] safetyDataByEmpire;

	public WorldAtlasAIHelper()
	{
	}

	/// <summary>
	/// Mean number of tiles per land region, set once in Initialize: land regions of 40, 50 and 60
	/// tiles give 50; 0 when there is no land region.
	/// </summary>
	public float AverageRegionSize { get; private set; }

	public Region[] Regions
	{
		get
		{
			// An empty array instead of null lets every loop over Regions run before Initialize
			// and after Release.
			return (this.world != null) ? this.world.Regions : new Region[0];
		}
	}

	public WorldParameters WorldParameters
	{
		get
		{
			// Reads through world with no check, so this needs Initialize to have run and Release
			// not yet.
			return this.world.WorldParameters;
		}
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.aiParameterDatabase = Databases.GetDatabase<AIParameterDatatableElement>(false);
		this.aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.visibilityService = game.Services.GetService<IVisibilityService>();
		this.pathfindingService = game.Services.GetService<IPathfindingService>();
		this.world = game.World;
		// The count of major empires is handed to each AIRegionData.
		int numberOfMajorEmpires = Array.FindAll(game.Empires, (Empire empire) => empire is MajorEmpire).Length;
		// Sized by all empires, minor ones included, so an empire's Index addresses its own entry.
		this.regionDataByEmpire = new AIRegionData[game.Empires.Length][];
		this.safetyDataByEmpire = new AISafetyData[game.Empires.Length];
		int landPositions = 0;
		int landRegions = 0;
		for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
		{
			// Regions reads this.world, which must already be assigned above for this loop to see
			// the map.
			this.regionDataByEmpire[empireIndex] = new AIRegionData[this.Regions.Length];
			for (int regionIndex = 0; regionIndex < this.Regions.Length; regionIndex++)
			{
				this.regionDataByEmpire[empireIndex][regionIndex] = new AIRegionData(this, empireIndex, this.Regions[regionIndex], numberOfMajorEmpires);
			}

			this.safetyDataByEmpire[empireIndex] = new AISafetyData();
		}

		foreach (Region region in this.Regions)
		{
			if (region != null && region.IsLand)
			{
				landRegions++;
				landPositions += region.WorldPositions.Length;
			}
		}

		// Float division keeps the fraction, e.g. 150 tiles over 4 regions gives 37.5.
		this.AverageRegionSize = (landRegions > 0) ? landPositions / (float)landRegions : 0f;
		// Registered last, so consumers only find the helper once its arrays are built.
		serviceContainer.AddService<IWorldAtlasAIHelper>(this);
	}

	public override IEnumerator Load(Game game)
	{
		yield return base.Load(game);
		// Refreshes right after loading so the data matches the loaded game before the first AI
		// turn.
		this.UpdateRegionData();
	}

	public override void Release()
	{
		// With these null, UpdateRegionData returns at once; the query methods need Initialize
		// again.
		this.regionDataByEmpire = null;
		this.safetyDataByEmpire = null;
		this.world = null;
		this.worldPositionningService = null;
		this.visibilityService = null;
		this.pathfindingService = null;
		base.Release();
	}

	/// <summary>
	/// Refreshes the region data of every empire before the players play their turn.
	/// </summary>
	public override void RunAIThread()
	{
		base.RunAIThread();
		this.UpdateRegionData();
	}

	public int ComputeBirdEyeDistanceBetweenRegionAndEmpire(Empire empire, Region region)
	{
		// int.MaxValue is what an empire without any city gets; each city is measured to the
		// region's barycenter and the smallest distance kept.
		int distance = int.MaxValue;
		foreach (City city in empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			distance = Math.Min(distance, this.worldPositionningService.GetDistance(city.WorldPosition, region.Barycenter));
		}

		return distance;
	}

	/// <summary>
	/// Breadth-first search through land borders; the list is created when null and cleared
	/// otherwise. The match filter only decides which reached regions are reported: a region that
	/// fails it is still crossed to reach its neighbours.
	/// </summary>
	public void ComputeConnectedRegion(Empire empire, ref List<int> connectedRegions, Func<Region, bool> match = null)
	{
		if (connectedRegions == null)
		{
			connectedRegions = new List<int>();
		}

		connectedRegions.Clear();
		// Flags are indexed by Region.Index and set on enqueue, so each region enters the queue
		// once.
		bool[] visited = new bool[this.Regions.Length];
		Queue<int> regionsToVisit = new Queue<int>();
		foreach (City city in empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			// Null regions are dropped by VisitRegion.
			this.VisitRegion(city.Region, visited, regionsToVisit);
		}

		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null)
		{
			foreach (Army army in departmentOfDefense.Armies)
			{
				// An army in an ocean region seeds nothing, because VisitRegion skips ocean
				// regions.
				this.VisitRegion(this.worldPositionningService.GetRegion(army.WorldPosition), visited, regionsToVisit);
			}
		}

		while (regionsToVisit.Count > 0)
		{
			Region region = this.Regions[regionsToVisit.Dequeue()];
			if (match == null || match(region))
			{
				connectedRegions.Add(region.Index);
			}

			// Neighbours are expanded whether or not the region matched.
			foreach (Region.Border border in region.Borders)
			{
				this.VisitRegion(this.Regions[border.NeighbourRegionIndex], visited, regionsToVisit);
			}
		}
	}

	public void ComputeConnectedRegionNotColonized(Empire empire, float explorationRatioToReach, ref List<int> regionNotColonized)
	{
		// Keeps reachable regions with no city that the empire explored at least to the given
		// ratio.
		this.ComputeConnectedRegion(empire, ref regionNotColonized, (Region region) => !this.IsRegionColonizedBySomeone(region) && this.IsRegionExplored(empire, region, explorationRatioToReach));
	}

	public void ComputeConnectedRegionNotExplored(Empire empire, float explorationRatioToReach, ref List<int> regionNotExplored)
	{
		// Keeps reachable regions whose exploration ratio is below the given one.
		this.ComputeConnectedRegion(empire, ref regionNotExplored, (Region region) => !this.IsRegionExplored(empire, region, explorationRatioToReach));
	}

	/// <summary>
	/// Counts the other major empires that hold a city on the continent: those at war with the
	/// empire as enemies, those at peace or allied with it as allies.
	/// </summary>
	public void ComputeContinentOccupation(Empire empire, int continentID, out int numberOfAlliesOnContinent, out int numberOfEnnemiesOnContinent)
	{
		// Both counts start at zero so an empty continent gives 0 and 0.
		numberOfAlliesOnContinent = 0;
		numberOfEnnemiesOnContinent = 0;
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		foreach (Empire other in this.Game.Empires)
		{
			// Skips minor empires, the empire itself, and empires with no city on the continent;
			// the region scan runs once per other empire.
			if (!(other is MajorEmpire) || other == empire || !Array.Exists(this.Regions, (Region region) => region.ContinentID == continentID && this.IsRegionColonized(other, region)))
			{
				continue;
			}

			// An empire neither enemy nor friend is counted in neither total.
			if (departmentOfForeignAffairs.IsEnnemy(other))
			{
				numberOfEnnemiesOnContinent++;
			}
			else if (departmentOfForeignAffairs.IsFriend(other))
			{
				numberOfAlliesOnContinent++;
			}
		}
	}

	/// <summary>
	/// The list must be non-null; the Contains check keeps each neighbour once even if several
	/// borders lead to it.
	/// </summary>
	public void ComputeNeighbourRegions(Region region, ref List<Region> neighbourRegions)
	{
		neighbourRegions.Clear();
		foreach (Region.Border border in region.Borders)
		{
			Region neighbour = this.Regions[border.NeighbourRegionIndex];
			if (!neighbourRegions.Contains(neighbour))
			{
				neighbourRegions.Add(neighbour);
			}
		}
	}

	/// <summary>
	/// Same as the Region overload but on indexes, with the same non-null list precondition.
	/// </summary>
	public void ComputeNeighbourRegions(int regionIndex, ref List<int> neighbourRegions)
	{
		neighbourRegions.Clear();
		foreach (Region.Border border in this.Regions[regionIndex].Borders)
		{
			if (!neighbourRegions.Contains(border.NeighbourRegionIndex))
			{
				neighbourRegions.Add(border.NeighbourRegionIndex);
			}
		}
	}

	/// <summary>
	/// The connected land regions that nobody holds and that are no wasteland.
	/// </summary>
	public void ComputeRegionCandidateToColonization(Empire empire, ref List<int> listOfRegionToPacify)
	{
		// The search already skips ocean regions; this further keeps land that is not wasteland
		// and has no city.
		this.ComputeConnectedRegion(empire, ref listOfRegionToPacify, (Region region) => region.IsLand && !region.IsWasteland && !this.IsRegionColonizedBySomeone(region));
	}

	public float GetBestColonizePreferenceInRegionData(int empireIndex)
	{
		// Starting at 0 means negative preferences and an empty array both give 0.
		float best = 0f;
		foreach (AIRegionData regionData in this.regionDataByEmpire[empireIndex])
		{
			best = Math.Max(best, regionData.ColonizationPreference);
		}

		return best;
	}

	/// <summary>
	/// The share of the empire's border that it shares with the other empire.
	/// </summary>
	public float GetCommonBorderRatio(Empire empire, Empire otherEmpire)
	{
		// OverallBorderSize leaves out borders with the empire's own regions, so this is a share
		// of the outward border: 5 tiles shared out of 20 gives 0.25.
		int borderSize = this.GetEmpireBorderSize(empire.Index);
		if (borderSize == 0 || !(otherEmpire is MajorEmpire))
		{
			return 0f;
		}

		int commonBorder = 0;
		foreach (AIRegionData regionData in this.regionDataByEmpire[empire.Index])
		{
			if (regionData.IsColonizedByMe)
			{
				commonBorder += regionData.BorderByEmpireIndex[otherEmpire.Index];
			}
		}

		return commonBorder / (float)borderSize;
	}

	public int GetEmpireBorderSize(int empireIndex)
	{
		int borderSize = 0;
		foreach (AIRegionData regionData in this.regionDataByEmpire[empireIndex])
		{
			if (regionData.IsColonizedByMe)
			{
				borderSize += regionData.OverallBorderSize;
			}
		}

		return borderSize;
	}

	/// <summary>
	/// The biome of most of the region's tiles.
	/// </summary>
	public StaticString GetRegionBiome(Region region)
	{
		// A tie keeps the biome that reached the top count first, since the test is strict: tiles
		// A, B, B, A give B. An empty region gives the name of biome 0.
		Dictionary<byte, int> countByBiome = new Dictionary<byte, int>();
		byte mostFound = 0;
		int mostFoundCount = 0;
		foreach (WorldPosition worldPosition in region.WorldPositions)
		{
			byte biome = this.worldPositionningService.GetBiomeType(worldPosition);
			int count;
			countByBiome.TryGetValue(biome, out count);
			countByBiome[biome] = ++count;
			if (count > mostFoundCount)
			{
				mostFound = biome;
				mostFoundCount = count;
			}
		}

		return this.worldPositionningService.GetBiomeTypeMappingName(mostFound);
	}

	/// <summary>
	/// Returns the stored object itself; changes by the caller change the helper's data.
	/// </summary>
	public AIRegionData GetRegionData(int empireIndex, int regionIndex)
	{
		return this.regionDataByEmpire[empireIndex][regionIndex];
	}

	/// <summary>
	/// Returns the stored array itself, not a copy.
	/// </summary>
	public AIRegionData[] GetRegionData(int empireIndex)
	{
		return this.regionDataByEmpire[empireIndex];
	}

	public float GetRegionExplorationRatio(Empire empire, Region region)
	{
		return this.regionDataByEmpire[empire.Index][region.Index].ExplorationRatio;
	}

	/// <summary>
	/// Counts land regions of the continent that are not wasteland and have no city.
	/// </summary>
	public int GetRemainingFreeRegionInContinent(Empire empire, int continentIndex)
	{
		return Array.FindAll(this.Regions, (Region region) => region.ContinentID == continentIndex && region.IsLand && !region.IsWasteland && !this.IsRegionColonizedBySomeone(region)).Length;
	}

	/// <summary>
	/// Counts land regions of the continent the empire has not explored to the given ratio.
	/// </summary>
	public int GetRemainingRegionToExploreInContinent(Empire empire, int continentIndex, float explorationRatio)
	{
		return Array.FindAll(this.Regions, (Region region) => region.ContinentID == continentIndex && region.IsLand && !this.IsRegionExplored(empire, region, explorationRatio)).Length;
	}

	public AISafetyData GetSafetyData(Empire empire)
	{
		return this.safetyDataByEmpire[empire.Index];
	}

	/// <summary>
	/// The share of the world's land regions that the empire holds.
	/// </summary>
	public float GetWorldColonizationRatio(Empire empire)
	{
		// Held land regions over all land regions: 2 of 8 gives 0.25; 0 with no land.
		int landRegions = 0;
		int colonized = 0;
		foreach (Region region in this.Regions)
		{
			if (region.IsLand)
			{
				landRegions++;
				colonized += this.IsRegionColonized(empire, region) ? 1 : 0;
			}
		}

		return (landRegions > 0) ? colonized / (float)landRegions : 0f;
	}

	/// <summary>
	/// The share of the world's land tiles that the empire explored.
	/// </summary>
	public float GetWorldExplorationRatio(Empire empire)
	{
		// Weighted by tile count: a 10-tile region at 0.5 and a 30-tile one at 1.0 give 35/40 =
		// 0.875.
		float explored = 0f;
		int landPositions = 0;
		foreach (AIRegionData regionData in this.regionDataByEmpire[empire.Index])
		{
			if (regionData.Region.IsLand)
			{
				explored += regionData.ExplorationRatio * regionData.Region.WorldPositions.Length;
				landPositions += regionData.Region.WorldPositions.Length;
			}
		}

		return (landPositions > 0) ? explored / landPositions : 0f;
	}

	public bool IsContinentColonizedByEmpire(Empire empire, int continentID)
	{
		// True as soon as one region of the continent holds a city of the empire.
		return Array.Exists(this.Regions, (Region region) => region.ContinentID == continentID && this.IsRegionColonized(empire, region));
	}

	public bool IsRegionColonized(Empire empire, Region region)
	{
		// A region is held through its city only; a region without a city belongs to nobody.
		return region.City != null && region.City.Empire == empire;
	}

	public bool IsRegionColonizedBySomeone(Region region)
	{
		return region.City != null;
	}

	public bool IsRegionColonizedBySomeone(int regionIndex)
	{
		return this.IsRegionColonizedBySomeone(this.Regions[regionIndex]);
	}

	public bool IsRegionExplored(Empire empire, Region region, float explorationRatioToReach)
	{
		return this.IsRegionExplored(empire.Index, region.Index, explorationRatioToReach);
	}

	public bool IsRegionExplored(int empireIndex, int regionIndex, float explorationRatioToReach)
	{
		// A ratio equal to the threshold counts as explored.
		return this.regionDataByEmpire[empireIndex][regionIndex].ExplorationRatio >= explorationRatioToReach;
	}

	public bool IsRegionExploredBySomeone(Region region, float explorationRatioToReach)
	{
		// Only major empires count; the bound matches Game.Empires because the array was sized
		// from it.
		for (int empireIndex = 0; empireIndex < this.regionDataByEmpire.Length; empireIndex++)
		{
			if (this.Game.Empires[empireIndex] is MajorEmpire && this.IsRegionExplored(empireIndex, region.Index, explorationRatioToReach))
			{
				return true;
			}
		}

		return false;
	}

	public bool IsRegionPacified(Empire empire, Region region)
	{
		return this.IsRegionPacified(empire.Index, region.Index);
	}

	/// <summary>
	/// A region is pacified when no village of its minor faction is still active (each is
	/// pacified, converted or destroyed); a region without minor faction is.
	/// </summary>
	public bool IsRegionPacified(int empireIndex, int regionIndex)
	{
		// Reads the count from the last UpdateRegionData, so it lags changes made since.
		return this.regionDataByEmpire[empireIndex][regionIndex].VillageNotPacified == 0;
	}

	public bool IsTileTaggedAsExplored(int empireIndex, int regionIndex, WorldPosition position)
	{
		// Linear search in the empire's list for that region.
		return this.regionDataByEmpire[empireIndex][regionIndex].TilesTaggedAsExplored.Contains(position);
	}

	public void RefreshColonizationPreference(int empireIndex, Region region, float preference)
	{
		// Kept until ResetColonizePreferenceInRegionData; GetBestColonizePreferenceInRegionData
		// reads the highest.
		this.regionDataByEmpire[empireIndex][region.Index].ColonizationPreference = preference;
	}

	public void ResetColonizePreferenceInRegionData(int empireIndex)
	{
		foreach (AIRegionData regionData in this.regionDataByEmpire[empireIndex])
		{
			regionData.ColonizationPreference = 0f;
		}
	}

	public void TagTileAsExplored(int empireIndex, int regionIndex, WorldPosition position)
	{
		// The Contains check keeps the list free of duplicates; UpdateRegionData never clears it.
		List<WorldPosition> tiles = this.regionDataByEmpire[empireIndex][regionIndex].TilesTaggedAsExplored;
		if (!tiles.Contains(position))
		{
			tiles.Add(position);
		}
	}

	/// <summary>
	/// Finds the paths from the empire's city nearest to the region to the region's barycenter, the
	/// normal one and the one that goes round the unsafe regions. Returns whether the paths are
	/// still to be computed (the empire has no city yet): the region data asks again at its next
	/// read.
	/// </summary>
	public bool UpdateRegionDataPathes(AIRegionData regionData)
	{
		Empire empire = this.Game.Empires[regionData.EmpireIndex];
		City nearestCity = null;
		int nearestDistance = int.MaxValue;
		// Distance is to the region's barycenter; a tie keeps the first city found, as the test is
		// strict.
		foreach (City city in empire.GetAgency<DepartmentOfTheInterior>().Cities)
		{
			int distance = this.worldPositionningService.GetDistance(city.WorldPosition, regionData.Region.Barycenter);
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearestCity = city;
			}
		}

		if (nearestCity == null)
		{
			regionData.NormalPath = null;
			regionData.SafePath = null;
			return true;
		}

		// Both searches share this ground context and the flags, which ignore armies, fog of war
		// and zones of control; they differ only in the safety context passed for the safe path.
		PathfindingContext pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, empire, PathfindingMovementCapacity.Ground);
		pathfindingContext.RefreshProperties(1f, float.PositiveInfinity, false, false, float.PositiveInfinity, float.PositiveInfinity);
		PathfindingFlags flags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl;
		regionData.NormalPath = this.pathfindingService.FindPath(pathfindingContext, nearestCity.WorldPosition, regionData.Region.Barycenter, PathfindingManager.RequestMode.Default, null, flags, null);
		regionData.SafePath = this.pathfindingService.FindPath(pathfindingContext, nearestCity.WorldPosition, regionData.Region.Barycenter, PathfindingManager.RequestMode.Default, this.safetyDataByEmpire[empire.Index].SafePathfindingContext, flags, null);
		return false;
	}

	public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
	{
		AIParameterConverter aiParameterConverter;
		// Yields nothing when the database is missing, the name is absent or the entry has no
		// converters; as an iterator, the lookup runs only when the result is enumerated.
		if (this.aiParameterConverterDatabase != null && this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter) && aiParameterConverter.ToAIParameters != null)
		{
			for (int index = 0; index < aiParameterConverter.ToAIParameters.Length; index++)
			{
				yield return aiParameterConverter.ToAIParameters[index];
			}
		}
	}

	/// <summary>
	/// The parameters of a region are those of the AI parameter entry named after its biome.
	/// </summary>
	public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(Region region)
	{
		// Being an iterator, this throws only when enumeration starts, not at the call.
		if (region == null)
		{
			throw new ArgumentNullException("region");
		}

		AIParameterDatatableElement aiParameterDatatableElement;
		// Each enumeration calls Instantiate again, so callers get fresh parameter objects every
		// time.
		if (this.aiParameterDatabase != null && this.aiParameterDatabase.TryGetValue(this.GetRegionBiome(region), out aiParameterDatatableElement) && aiParameterDatatableElement.AIParameters != null)
		{
			for (int index = 0; index < aiParameterDatatableElement.AIParameters.Length; index++)
			{
				yield return aiParameterDatatableElement.AIParameters[index].Instantiate();
			}
		}
	}

	public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(Region region)
	{
		if (region == null)
		{
			throw new ArgumentNullException("region");
		}

		// After the null check nothing is yielded: regions have no prerequisites here.
		yield break;
	}

	private void VisitRegion(Region region, bool[] visited, Queue<int> regionsToVisit)
	{
		// Null and ocean regions never enter the search; marking on enqueue stops a region being
		// queued twice.
		if (region != null && !region.IsOcean && !visited[region.Index])
		{
			visited[region.Index] = true;
			regionsToVisit.Enqueue(region.Index);
		}
	}

	/// <summary>
	/// Refreshes, for each empire and region, what the empire explored of the region, whether it
	/// holds it, its borders, the distance to its cities and the villages left to pacify; then the
	/// empire's unsafe regions (held by an empire it is at war with, or with villages still
	/// active).
	/// </summary>
	private void UpdateRegionData()
	{
		// Covers a call before Initialize or after Release.
		if (this.regionDataByEmpire == null)
		{
			return;
		}

		for (int empireIndex = 0; empireIndex < this.regionDataByEmpire.Length; empireIndex++)
		{
			Empire empire = this.Game.Empires[empireIndex];
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			AISafetyData safetyData = this.safetyDataByEmpire[empireIndex];
			// Both sets are rebuilt from scratch each refresh, and each region ends in exactly one
			// of them.
			safetyData.SafeRegionIndexes.Clear();
			safetyData.UnsafeRegionIndexes.Clear();
			safetyData.CanGoOnWater = PathfindingManager.CanFreeEmbark(empire);
			foreach (AIRegionData regionData in this.regionDataByEmpire[empireIndex])
			{
				Region region = regionData.Region;
				int explored = 0;
				foreach (WorldPosition worldPosition in region.WorldPositions)
				{
					// Without a visibility service no tile counts as explored, giving a ratio of
					// 0.
					explored += (this.visibilityService != null && this.visibilityService.IsWorldPositionExploredFor(worldPosition, empire)) ? 1 : 0;
				}

				// 12 of 16 tiles explored gives 0.75; a region without tiles gives 0 instead of
				// dividing by zero.
				regionData.ExplorationRatio = (region.WorldPositions.Length > 0) ? explored / (float)region.WorldPositions.Length : 0f;
				bool wasColonizedByMe = regionData.IsColonizedByMe;
				regionData.IsColonizedByMe = this.IsRegionColonized(empire, region);
				// Records the turn only when a held region stops being held, not while it stays
				// lost.
				if (wasColonizedByMe && !regionData.IsColonizedByMe)
				{
					regionData.LostByMeAtTurn = this.Game.Turn;
				}

				// Stays float.MaxValue when the empire has no city or no interior department.
				regionData.MinimalDistanceToMyCities = float.MaxValue;
				if (departmentOfTheInterior != null)
				{
					foreach (City city in departmentOfTheInterior.Cities)
					{
						regionData.MinimalDistanceToMyCities = Math.Min(regionData.MinimalDistanceToMyCities, this.worldPositionningService.GetDistance(city.WorldPosition, region.Barycenter));
					}
				}

				this.UpdateBorders(regionData, empire, departmentOfForeignAffairs);
				this.UpdateVillages(regionData, empire);
				// Called after ownership, borders and villages are refreshed, since the paths
				// depend on them.
				regionData.NeedToRecomputePathes();
				// Enemy ownership needs foreign affairs; regions held by the empire itself,
				// friends or neutrals count as safe unless villages remain active.
				bool heldByEnemy = region.City != null && region.City.Empire != empire && departmentOfForeignAffairs != null && departmentOfForeignAffairs.IsEnnemy(region.City.Empire);
				if (heldByEnemy || regionData.VillageNotPacified > 0)
				{
					safetyData.UnsafeRegionIndexes.Add(region.Index);
				}
				else
				{
					safetyData.SafeRegionIndexes.Add(region.Index);
				}
			}
		}
	}

	private void UpdateBorders(AIRegionData regionData, Empire empire, DepartmentOfForeignAffairs departmentOfForeignAffairs)
	{
		// The same object is reused each refresh, so every counter is reset before adding.
		Array.Clear(regionData.BorderByEmpireIndex, 0, regionData.BorderByEmpireIndex.Length);
		regionData.BorderWithMe = 0;
		regionData.BorderWithAllied = 0;
		regionData.BorderWithEnnemy = 0;
		regionData.BorderWithNeutral = 0;
		regionData.BorderWithWasteland = 0;
		regionData.OverallBorderSize = 0;
		foreach (Region.Border border in regionData.Region.Borders)
		{
			Region neighbour = this.Regions[border.NeighbourRegionIndex];
			int size = border.WorldPositions.Length;
			Empire owner = (neighbour.City != null) ? neighbour.City.Empire : null;
			// Own borders go only to BorderWithMe: borders of 3 with own land, 4 with ocean and 5
			// with an enemy give BorderWithMe 3, OverallBorderSize 9, BorderWithWasteland 4,
			// BorderWithEnnemy 5.
			if (owner == empire)
			{
				regionData.BorderWithMe += size;
				continue;
			}

			regionData.OverallBorderSize += size;
			// Checked before ownership, so a held wasteland region still counts as wasteland.
			if (neighbour.IsOcean || neighbour.IsWasteland)
			{
				regionData.BorderWithWasteland += size;
			}
			else if (owner == null || departmentOfForeignAffairs == null)
			{
				// With no owner, or no foreign affairs to judge relations, the border counts as
				// neutral.
				regionData.BorderWithNeutral += size;
			}
			else
			{
				// The bound check keeps an owner index beyond the array from throwing.
				if (owner.Index < regionData.BorderByEmpireIndex.Length)
				{
					regionData.BorderByEmpireIndex[owner.Index] += size;
				}

				if (departmentOfForeignAffairs.IsEnnemy(owner))
				{
					regionData.BorderWithEnnemy += size;
				}
				else if (departmentOfForeignAffairs.IsFriend(owner))
				{
					regionData.BorderWithAllied += size;
				}
				else
				{
					regionData.BorderWithNeutral += size;
				}
			}
		}
	}

	private void UpdateVillages(AIRegionData regionData, Empire empire)
	{
		regionData.VillageTotalCount = 0;
		regionData.VillageNotPacified = 0;
		regionData.VillageDestroyed = 0;
		regionData.VillageConvertedByOtherCount = 0;
		regionData.VillagePacifiedOrConvertedByMeCount = 0;
		MinorEmpire minorEmpire = regionData.Region.MinorEmpire;
		BarbarianCouncil barbarianCouncil = (minorEmpire != null) ? minorEmpire.GetAgency<BarbarianCouncil>() : null;
		// No minor faction or no council leaves every count at 0, so IsRegionPacified reports
		// true.
		if (barbarianCouncil == null)
		{
			return;
		}

		// Each village counts once, in the first state that matches: destroyed, then converted,
		// then pacified.
		foreach (Village village in barbarianCouncil.Villages)
		{
			regionData.VillageTotalCount++;
			if (barbarianCouncil.IsVillageDestroyed(village))
			{
				regionData.VillageDestroyed++;
			}
			else if (village.HasBeenConverted)
			{
				// Villages converted by this empire are counted together with pacified ones.
				if (village.HasBeenConvertedBy == empire)
				{
					regionData.VillagePacifiedOrConvertedByMeCount++;
				}
				else
				{
					regionData.VillageConvertedByOtherCount++;
				}
			}
			else if (village.HasBeenPacified)
			{
				regionData.VillagePacifiedOrConvertedByMeCount++;
			}
			else
			{
				regionData.VillageNotPacified++;
			}
		}
	}
}
