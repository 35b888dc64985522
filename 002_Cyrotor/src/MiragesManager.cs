/*
 * Spawns seasonal mirage armies and recognises existing ones by their tags. BindServices binds the
 * pathfinding, season, wildlings and world position services, registers the manager, and loads the
 * definitions sorted by Order. Each seasonal run records the turn and may first kill the current
 * mirages. Then, for each matching definition, it builds a noise map over the whole world and
 * keeps tiles at or above the threshold that pass the region and terrain checks. It asks the
 * wildlings service to spawn armies on those tiles. Only the last generated turn is saved and
 * loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class MiragesManager : GameAncillary, IXmlSerializable, IService, IMiragesService
{
	/// <summary>
	/// An army counts as a mirage when it carries this tag and also holds at least one unit whose
	/// design carries MirageUnitTag.
	/// </summary>
	public static readonly StaticString MirageArmyTag = new StaticString("MirageArmy");

	public static readonly StaticString MirageUnitTag = new StaticString("MirageUnit");

	private Game game;

	private IPathfindingService pathfindingService;

	private ISeasonService seasonService;

	private IWildlingsService wildlingService;

	private IWorldPositionningService worldPositionService;

	/// <summary>
	/// Sorted by Order in BindServices. Lookups and seasonal generation walk the array in that
	/// order, so the lowest Order wins when several names match.
	/// </summary>
	private MirageDefinition[] mirageDefinitions = new MirageDefinition[0];

	/// <summary>
	/// Stays -1 until a generation runs or a saved value is read. It is set to the game turn at the
	/// start of each seasonal run, even when no definition matches.
	/// </summary>
	private int lastGeneratedTurn = -1;

	public void ReadXml(XmlReader reader)
	{
		reader.ReadVersionAttribute();
		reader.ReadStartElement();
		// The element is optional, so a save without it keeps the -1 default.
		if (reader.IsStartElement("LastGeneratedTurn"))
		{
			lastGeneratedTurn = reader.ReadElementString<int>("LastGeneratedTurn");
		}
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteVersionAttribute(1);
		writer.WriteAttributeString("AssemblyQualifiedName", GetType().AssemblyQualifiedName);
		writer.WriteElementString("LastGeneratedTurn", lastGeneratedTurn);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		game = gameService.Game as Game;
		Diagnostics.Assert(game != null);
		yield return BindService(serviceContainer, delegate(IPathfindingService service)
		{
			pathfindingService = service;
		});
		yield return BindService(serviceContainer, delegate(ISeasonService service)
		{
			seasonService = service;
		});
		yield return BindService(serviceContainer, delegate(IWildlingsService service)
		{
			wildlingService = service;
		});
		yield return BindService(serviceContainer, delegate(IWorldPositionningService service)
		{
			worldPositionService = service;
		});
		// Registered only after all four dependencies are bound. The definitions are then loaded
		// and sorted.
		serviceContainer.AddService<IMiragesService>(this);
		IDatabase<MirageDefinition> mirageDefinitionDatabase = Databases.GetDatabase<MirageDefinition>(false);
		Diagnostics.Assert(mirageDefinitionDatabase != null);
		mirageDefinitions = mirageDefinitionDatabase.GetValues();
		Array.Sort(mirageDefinitions, (MirageDefinition left, MirageDefinition right) => left.Order.CompareTo(right.Order));
	}

	public override IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield return base.Ignite(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
	}

	public bool GarrisonContainsMirageUnits(IGarrison garrison)
	{
		foreach (Unit unit in garrison.Units)
		{
			if (IsMirageUnit(unit))
			{
				return true;
			}
		}
		return false;
	}

	public int GetLastGeneratedTurn()
	{
		return lastGeneratedTurn;
	}

	public MirageDefinition GetMirageDefinition(StaticString name)
	{
		for (int i = 0; i < mirageDefinitions.Length; i++)
		{
			if (mirageDefinitions[i].Name.Equals(name))
			{
				return mirageDefinitions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null for armies that are not mirages. Otherwise it returns the first definition
	/// whose name is an army tag. If fallbackAtUnits is set, it falls back to the first match found
	/// on the army's units.
	/// </summary>
	public MirageDefinition GetMirageDefinition(Army army, bool fallbackAtUnits)
	{
		if (!IsMirageArmy(army))
		{
			return null;
		}
		for (int i = 0; i < mirageDefinitions.Length; i++)
		{
			if (army.SimulationObject.Tags.Contains(mirageDefinitions[i].Name))
			{
				return mirageDefinitions[i];
			}
		}
		if (fallbackAtUnits)
		{
			foreach (Unit unit in army.Units)
			{
				MirageDefinition mirageDefinition = GetMirageDefinition(unit);
				if (mirageDefinition != null)
				{
					return mirageDefinition;
				}
			}
		}
		return null;
	}

	public MirageDefinition GetMirageDefinition(Unit unit)
	{
		if (!IsMirageUnit(unit))
		{
			return null;
		}
		for (int i = 0; i < mirageDefinitions.Length; i++)
		{
			if (unit.SimulationObject.Tags.Contains(mirageDefinitions[i].Name))
			{
				return mirageDefinitions[i];
			}
		}
		return null;
	}

	public bool IsMirageArmy(Army army)
	{
		bool result;
		// Both checks are needed: an army that carries the army tag but holds no mirage unit is
		// not counted.
		if (army.SimulationObject.Tags.Contains(MirageArmyTag))
		{
			result = GarrisonContainsMirageUnits(army);
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool IsMirageUnit(Unit unit)
	{
		// Checks the design's tags, while GetMirageDefinition(Unit) matches names against the
		// unit's own simulation tags.
		return unit.UnitDesign.Tags.Contains(MirageUnitTag);
	}

	public void RunMirageGenerationForCurrentSeason(int seed, bool killCurrentMirages)
	{
		// Recorded before anything else, so the turn is saved even if no definition fits the
		// season.
		lastGeneratedTurn = game.Turn;
		if (killCurrentMirages)
		{
			DestroyAllMirages();
		}
		string seasonType = seasonService.GetCurrentSeason().SeasonDefinition.SeasonType;
		for (int i = 0; i < mirageDefinitions.Length; i++)
		{
			MirageDefinition mirageDefinition = mirageDefinitions[i];
			// Skips definitions with Order 0, with no SeasonType, or with another season. Adding i
			// to the seed gives each definition its own seed: seed 100 gives 100, 101 and 102 by
			// sorted index.
			if (mirageDefinition != null && mirageDefinition.Order != 0 && !string.IsNullOrEmpty(mirageDefinition.SeasonType) && mirageDefinition.SeasonType.Equals(seasonType))
			{
				RunMirageGenerationForSeason(seed + i, mirageDefinition);
			}
		}
	}

	private void DestroyAllMirages()
	{
		// Armies are gathered into a separate list before any is killed, so the kill loop does not
		// walk the lesser empire's own Armies list.
		List<Army> miragesArmies = GetMiragesArmies();
		for (int i = 0; i < miragesArmies.Count; i++)
		{
			wildlingService.KillArmy(miragesArmies[i].GUID);
		}
	}

	private List<Army> GetMiragesArmies()
	{
		List<Army> list = new List<Army>();
		Empire lesserEmpire = wildlingService.GetLesserEmpire();
		DepartmentOfDefense departmentOfDefense = lesserEmpire.GetAgency<DepartmentOfDefense>();
		for (int i = 0; i < departmentOfDefense.Armies.Count; i++)
		{
			Army army = departmentOfDefense.Armies[i];
			if (IsMirageArmy(army))
			{
				list.Add(army);
			}
		}
		return list;
	}

	/// <summary>
	/// Returns Threshold times the multiplier of the first override whose key equals the season
	/// intensity name, or Threshold alone. For example, Threshold 0.6 with a matching multiplier of
	/// 2 gives 1.2.
	/// </summary>
	private float GetGenerationNoiseThresholMultiplier(MirageDefinition.GenerationSettings generationSettings)
	{
		float threshold = generationSettings.Threshold;
		MirageDefinition.GenerationSettings.GenerationOverrides[] overrides = generationSettings.Overrides;
		if (overrides != null && overrides.Length > 0)
		{
			string seasonIntensityName = seasonService.GetSeasonIntensityName();
			if (!string.IsNullOrEmpty(seasonIntensityName))
			{
				for (int i = 0; i < overrides.Length; i++)
				{
					string overrideKey = overrides[i].OverrideKey;
					if (!string.IsNullOrEmpty(overrideKey) && overrideKey.Equals(seasonIntensityName))
					{
						return threshold * overrides[i].ThresholdMultiplier;
					}
				}
			}
		}
		return threshold;
	}

	private bool GetTerrainCompatibility(MirageDefinition mirageDefinition, WorldPosition worldPosition)
	{
		Region region = worldPositionService.GetRegion(worldPosition);
		bool isTerrainAllowed = false;
		// Any only excludes wastelands. Land and Ocean also require the tile itself to be
		// non-water or water, so a water tile inside a land region fails Land.
		switch (mirageDefinition.AllowedTerrain)
		{
		case MirageDefinition.TerrainType.Any:
			isTerrainAllowed = !region.IsWasteland;
			break;
		case MirageDefinition.TerrainType.Land:
			isTerrainAllowed = region.IsLand && !worldPositionService.IsWaterTile(worldPosition);
			break;
		case MirageDefinition.TerrainType.Ocean:
			isTerrainAllowed = region.IsOcean && worldPositionService.IsWaterTile(worldPosition);
			break;
		default:
			isTerrainAllowed = false;
			break;
		}
		if (!isTerrainAllowed)
		{
			return false;
		}
		// Even on allowed terrain, a tile is rejected if an army or district occupies it or if
		// pathfinding cannot stop there.
		if (worldPositionService.GetArmyAtPosition(worldPosition) != null || worldPositionService.GetDistrict(worldPosition) != null || !pathfindingService.IsTileStopable(worldPosition, PathfindingMovementCapacity.All))
		{
			return false;
		}
		return true;
	}

	private bool GetRegionCompatibility(MirageDefinition mirageDefinition, WorldPosition worldPosition)
	{
		Region region = worldPositionService.GetRegion(worldPosition);
		// When the definition allows neutral regions only, a region with any owner rejects spawns.
		if (mirageDefinition.AllowNeutralRegionsOnly && region.Owner != null)
		{
			return false;
		}
		return true;
	}

	private void RunMirageGenerationForSeason(int seed, MirageDefinition mirageDefinition)
	{
		MirageDefinition.GenerationSettings generationSettings = mirageDefinition.Settings;
		float generationNoiseThresholMultiplier = GetGenerationNoiseThresholMultiplier(generationSettings);
		// Normalized noise never exceeds 1, so a threshold above 1 could match no tile and the
		// whole pass is skipped.
		if (!(generationNoiseThresholMultiplier > 1f))
		{
			NoiseHelper.BufferGenerationData bufferGenerationData = generationSettings.BufferGenerationData;
			NoiseHelper.ApplyRandomOffsetToBufferGenerationData(seed, ref bufferGenerationData);
			Vector2 mapSize = new Vector2(this.Game.World.WorldParameters.Columns, game.World.WorldParameters.Rows);
			float[,] noiseMap = new float[(int)mapSize.x, (int)mapSize.y];
			float minNoise = float.MaxValue;
			float maxNoise = float.MinValue;
			// The first pass samples every tile and tracks the minimum and maximum, which the
			// second pass needs to normalize values.
			for (int i = 0; i < mapSize.y; i++)
			{
				for (int j = 0; j < mapSize.x; j++)
				{
					Vector2 input = new Vector2(j / mapSize.x, i / mapSize.y);
					float noiseCyclicMap = NoiseHelper.GetNoiseCyclicMap(input, bufferGenerationData, mapSize);
					if (noiseCyclicMap < minNoise)
					{
						minNoise = noiseCyclicMap;
					}
					if (noiseCyclicMap > maxNoise)
					{
						maxNoise = noiseCyclicMap;
					}
					noiseMap[j, i] = noiseCyclicMap;
				}
			}
			List<WorldPosition> spawnPositions = new List<WorldPosition>();
			List<StaticString> armyTags = new List<StaticString>();
			// The definition name goes into both tag lists, so the GetMirageDefinition overloads
			// can later find the definition for spawned armies and units.
			armyTags.Add(MirageArmyTag);
			armyTags.Add(mirageDefinition.Name);
			List<StaticString> unitTags = new List<StaticString>();
			unitTags.Add(MirageUnitTag);
			unitTags.Add(mirageDefinition.Name);
			for (int k = 0; k < mapSize.y; k++)
			{
				for (int l = 0; l < mapSize.x; l++)
				{
					// InverseLerp maps the sampled range to 0..1. For example, min -0.5, max 1.5
					// and noise 1.0 give 0.75, which is kept when the threshold is 0.75 or less.
					float normalizedNoise = Mathf.InverseLerp(minNoise, maxNoise, noiseMap[l, k]);
					if (!(normalizedNoise < generationNoiseThresholMultiplier))
					{
						// The row goes first and the column second, while noiseMap is indexed by
						// column first.
						WorldPosition worldPosition = new WorldPosition(k, l);
						if (worldPosition.IsValid && GetRegionCompatibility(mirageDefinition, worldPosition) && GetTerrainCompatibility(mirageDefinition, worldPosition))
						{
							spawnPositions.Add(worldPosition);
						}
					}
				}
			}
			// All qualifying tiles of this definition go to the wildlings service in one call,
			// together with the definition's designs, level and behaviour.
			if (spawnPositions.Count > 0)
			{
				wildlingService.SpawnArmies(spawnPositions.ToArray(), mirageDefinition.UnitDesigns, armyTags, unitTags, mirageDefinition.ArmyLevel, mirageDefinition.ArmyBehaviour);
			}
		}
	}
}
