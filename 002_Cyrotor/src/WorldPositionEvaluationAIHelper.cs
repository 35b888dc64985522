using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The AI helper that scores world positions for an empire: what a tile would give (its food,
/// industry, dust, science and influence, as a district of the empire's city would) for a city
/// founded there (the tile and the ring around it) or for a city's extension; and the plain
/// geometry of lists of positions. Each empire has its city proxy (a city of the empire's class
/// under the empire) and a district proxy under it, through which a tile the empire has no
/// district on is estimated.
/// </summary>
public class WorldPositionEvaluationAIHelper : AIHelper, IWorldPositionEvaluationAIHelper, IService
{
	/// <summary>
	/// The district properties a position is scored by, in the order of the scores.
	/// </summary>
	public static readonly StaticString[] ResourceNames = new StaticString[]
	{
		SimulationProperties.DistrictFood,
		SimulationProperties.DistrictIndustry,
		SimulationProperties.DistrictDust,
		SimulationProperties.DistrictScience,
		SimulationProperties.DistrictCityPoint
	};

	private readonly Dictionary<int, SimulationObject> cityProxyByEmpire = new Dictionary<int, SimulationObject>();

	private readonly Dictionary<int, SimulationObject> districtProxyByEmpire = new Dictionary<int, SimulationObject>();

	private IWorldPositionningService worldPositionningService;

	private IDatabase<AIParameterConverter> aiParameterConverterDatabase;

	public WorldPositionEvaluationAIHelper()
	{
	}

	public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
	{
		yield return base.Initialize(serviceContainer, game);
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
		serviceContainer.AddService<IWorldPositionEvaluationAIHelper>(this);
	}

	public override void Release()
	{
		foreach (SimulationObject cityProxy in this.cityProxyByEmpire.Values)
		{
			if (cityProxy.Parent != null)
			{
				cityProxy.Parent.RemoveChild(cityProxy);
			}
		}

		this.cityProxyByEmpire.Clear();
		this.districtProxyByEmpire.Clear();
		this.worldPositionningService = null;
		base.Release();
	}

	public void ComputeBarycenter(WorldPosition[] listOfPosition, out WorldPosition barycenter)
	{
		barycenter = WorldPosition.Invalid;
		if (listOfPosition == null || listOfPosition.Length == 0)
		{
			return;
		}

		int row = 0;
		int column = 0;
		for (int index = 0; index < listOfPosition.Length; index++)
		{
			row += listOfPosition[index].Row;
			column += listOfPosition[index].Column;
		}

		barycenter = new WorldPosition((short)(row / listOfPosition.Length), (short)(column / listOfPosition.Length));
	}

	public void ComputeClosestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final)
	{
		this.ComputePositionInList(listOfPosition, origin, false, out final);
	}

	/// <summary>
	/// For each of the six orientations, the land tiles of the position's region met in a line from
	/// the position before leaving the region or reaching water: the room a city there has to
	/// grow that way.
	/// </summary>
	public void ComputeCountByOrientation(WorldPosition position, ref int[] countByOrientation)
	{
		short regionIndex = this.worldPositionningService.GetRegionIndex(position);
		for (int orientation = 0; orientation < countByOrientation.Length; orientation++)
		{
			countByOrientation[orientation] = 0;
			WorldPosition next = this.worldPositionningService.GetNeighbourTile(position, (WorldOrientation)orientation, 1);
			while (next.IsValid && next != position && this.worldPositionningService.GetRegionIndex(next) == regionIndex && !this.worldPositionningService.IsWaterTile(next))
			{
				countByOrientation[orientation]++;
				next = this.worldPositionningService.GetNeighbourTile(next, (WorldOrientation)orientation, 1);
			}
		}
	}

	public void ComputeFarestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final)
	{
		this.ComputePositionInList(listOfPosition, origin, true, out final);
	}

	public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
	{
		AIParameterConverter aiParameterConverter;
		if (this.aiParameterConverterDatabase != null && this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter) && aiParameterConverter.ToAIParameters != null)
		{
			for (int index = 0; index < aiParameterConverter.ToAIParameters.Length; index++)
			{
				yield return aiParameterConverter.ToAIParameters[index];
			}
		}
	}

	/// <summary>
	/// A scored position's parameters are its scores, one a resource.
	/// </summary>
	public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(WorldPositionScore element)
	{
		if (element == null)
		{
			throw new ArgumentNullException("element");
		}

		for (int index = 0; index < element.Scores.Length; index++)
		{
			yield return element.Scores[index];
		}
	}

	public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(WorldPositionScore element)
	{
		if (element == null)
		{
			throw new ArgumentNullException("element");
		}

		yield break;
	}

	/// <summary>
	/// The empire's city proxy: a city of the empire's class under the empire, made at the first
	/// call.
	/// </summary>
	public SimulationObject GetEmpireCityProxy(Empire empire)
	{
		SimulationObject cityProxy;
		if (!this.cityProxyByEmpire.TryGetValue(empire.Index, out cityProxy))
		{
			cityProxy = new SimulationObject("WorldPositionEvaluationAIHelper.CityProxy#" + empire.Index)
			{
				ModifierForward = ModifierForwardType.ChildrenOnly
			};
			SimulationDescriptor classCityDescriptor;
			if (Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue("ClassCity", out classCityDescriptor))
			{
				cityProxy.AddDescriptor(classCityDescriptor);
			}

			empire.SimulationObject.AddChild_ModifierForwardType_ChildrenOnly(cityProxy);
			SimulationObject districtProxy = new SimulationObject("WorldPositionEvaluationAIHelper.DistrictProxy#" + empire.Index)
			{
				ModifierForward = ModifierForwardType.ChildrenOnly
			};
			cityProxy.AddChild_ModifierForwardType_ChildrenOnly(districtProxy);
			this.cityProxyByEmpire.Add(empire.Index, cityProxy);
			this.districtProxyByEmpire.Add(empire.Index, districtProxy);
		}

		return cityProxy;
	}

	/// <summary>
	/// The score of a city founded on each candidate: what the candidate and the tiles around it
	/// give; HasCostalTile when one of them is water.
	/// </summary>
	public WorldPositionScore[] GetWorldPositionColonizationScore(Empire empire, WorldPosition[] listOfPositionCandidate)
	{
		WorldPositionScore[] scores = new WorldPositionScore[listOfPositionCandidate.Length];
		for (int index = 0; index < listOfPositionCandidate.Length; index++)
		{
			WorldPositionScore score = new WorldPositionScore(listOfPositionCandidate[index], WorldPositionEvaluationAIHelper.ResourceNames);
			foreach (WorldPosition worldPosition in WorldPosition.ParseTilesInRange(listOfPositionCandidate[index], 1, this.Game.World.WorldParameters))
			{
				if (this.worldPositionningService.IsWaterTile(worldPosition))
				{
					score.HasCostalTile = true;
				}

				this.AddTileScore(empire, null, worldPosition, score);
			}

			this.ComputeCountByOrientation(listOfPositionCandidate[index], ref score.CountByOrientation);
			scores[index] = score;
		}

		return scores;
	}

	/// <summary>
	/// The score of each position where the city could extend: its exploitation tiles that touch
	/// its center or an extension.
	/// </summary>
	public WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city)
	{
		List<WorldPosition> candidates = new List<WorldPosition>();
		foreach (District district in city.Districts)
		{
			if (district.Type == DistrictType.Exploitation && this.CountBuiltDistrictsAround(city, district.WorldPosition) > 0)
			{
				candidates.Add(district.WorldPosition);
			}
		}

		return this.GetWorldPositionExpansionScore(empire, city, candidates);
	}

	/// <summary>
	/// The score of an extension of the city on the position: what the tiles around it that the
	/// city does not exploit yet would give; NewDistrictNeighbourgNumber counts the built districts
	/// it touches, SumOfLostTiles the tiles around it that can't be exploited.
	/// </summary>
	public WorldPositionScore GetWorldPositionExpansionScore(Empire empire, City city, WorldPosition worldPosition)
	{
		WorldPositionScore score = new WorldPositionScore(worldPosition, WorldPositionEvaluationAIHelper.ResourceNames);
		score.NewDistrictNeighbourgNumber = this.CountBuiltDistrictsAround(city, worldPosition);
		foreach (WorldPosition neighbour in WorldPosition.ParseTilesInRange(worldPosition, 1, this.Game.World.WorldParameters))
		{
			if (neighbour == worldPosition || this.FindDistrict(city, neighbour) != null)
			{
				continue;
			}

			if (this.worldPositionningService.IsWaterTile(neighbour))
			{
				score.HasCostalTile = true;
			}

			if (!this.worldPositionningService.IsExploitable(neighbour, empire.Bits))
			{
				score.SumOfLostTiles++;
				continue;
			}

			this.AddTileScore(empire, city, neighbour, score);
		}

		this.ComputeCountByOrientation(worldPosition, ref score.CountByOrientation);
		return score;
	}

	public WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city, IEnumerable<WorldPosition> worldPosition)
	{
		List<WorldPositionScore> scores = new List<WorldPositionScore>();
		foreach (WorldPosition position in worldPosition)
		{
			scores.Add(this.GetWorldPositionExpansionScore(empire, city, position));
		}

		return scores.ToArray();
	}

	public bool IsPositionInRange(WorldPosition origin, WorldPosition destination, int range)
	{
		return this.worldPositionningService.GetDistance(origin, destination) <= range;
	}

	/// <summary>
	/// Adds what the tile gives the empire: the district of the city (or the empire's city that
	/// holds the tile) when there is one, else the tile estimated through the empire's district
	/// proxy. A tile that can't be exploited gives nothing.
	/// </summary>
	private void AddTileScore(Empire empire, City city, WorldPosition worldPosition, WorldPositionScore score)
	{
		if (!this.worldPositionningService.IsExploitable(worldPosition, empire.Bits))
		{
			return;
		}

		Region region = this.worldPositionningService.GetRegion(worldPosition);
		District district = null;
		if (region != null && region.City != null && region.City.Empire == empire)
		{
			district = this.FindDistrict(region.City, worldPosition);
		}

		SimulationObject simulationObject = (district != null) ? district.SimulationObject : null;
		if (simulationObject == null)
		{
			this.GetEmpireCityProxy(empire);
			simulationObject = this.districtProxyByEmpire[empire.Index];
			simulationObject.RemoveAllDescriptors_ModifierForwardType_ChildrenOnly();
			DepartmentOfTheInterior.ApplyDistrictProxyDescriptors(empire, simulationObject, worldPosition, DistrictType.Exploitation, true, false);
		}

		simulationObject.Refresh();
		for (int index = 0; index < score.Scores.Length; index++)
		{
			score.Scores[index].Value += simulationObject.GetPropertyValue(score.Scores[index].Name);
		}
	}

	private int CountBuiltDistrictsAround(City city, WorldPosition worldPosition)
	{
		int count = 0;
		for (int orientation = 0; orientation < 6; orientation++)
		{
			District district = this.FindDistrict(city, this.worldPositionningService.GetNeighbourTile(worldPosition, (WorldOrientation)orientation, 1));
			if (district != null && district.Type != DistrictType.Exploitation)
			{
				count++;
			}
		}

		return count;
	}

	private void ComputePositionInList(WorldPosition[] listOfPosition, WorldPosition origin, bool farest, out WorldPosition final)
	{
		final = WorldPosition.Invalid;
		int bestDistance = farest ? -1 : int.MaxValue;
		if (listOfPosition == null)
		{
			return;
		}

		for (int index = 0; index < listOfPosition.Length; index++)
		{
			int distance = this.worldPositionningService.GetDistance(origin, listOfPosition[index]);
			if (farest ? distance > bestDistance : distance < bestDistance)
			{
				bestDistance = distance;
				final = listOfPosition[index];
			}
		}
	}

	private District FindDistrict(City city, WorldPosition worldPosition)
	{
		foreach (District district in city.Districts)
		{
			if (district.WorldPosition == worldPosition)
			{
				return district;
			}
		}

		return null;
	}
}
