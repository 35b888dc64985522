using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Hybrid.World;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;
using UnityEngine;

/// <summary>
/// The game's queries on the world map (IWorldPositionningService): what each tile is (terrain,
/// height, biome, anomaly, river, ridge, region, water), what stands on it (army, district, point
/// of interest), who explored it, and where one may build. It reads the maps and tables of the
/// world's atlas, once the world is loaded.
/// </summary>
public class WorldPositionning : GameAncillary, IService, IWorldPositionningService
{
	/// <summary>
	/// Property of a point of interest whose tile can't hold a city's center district.
	/// </summary>
	public static readonly StaticString PreventsDistrictTypeCenterConstruction = new StaticString("PreventsDistrictTypeCenterConstruction");

	/// <summary>
	/// Property of a point of interest whose tile can't hold an extension district.
	/// </summary>
	public static readonly StaticString PreventsDistrictTypeExtensionConstruction = new StaticString("PreventsDistrictTypeExtensionConstruction");

	/// <summary>
	/// Carried by a unit under a friendly banner: its army is no target for others.
	/// </summary>
	public static readonly StaticString FriendlyBannerDescriptor = new StaticString("UnitAbilityFriendlyBanner");

	/// <summary>
	/// The hero skill that puts the hero's whole army under a friendly banner.
	/// </summary>
	public static readonly StaticString FriendlyBannerSkill = new StaticString("HeroSkillFriendlyBanner");

	/// <summary>
	/// Carried by a district that fires on the enemy armies next to it.
	/// </summary>
	public static readonly StaticString DefensiveTowerDescriptor = new StaticString("DefensiveTower");

	/// <summary>
	/// Part of the name of the terrain types of lakes, water tiles inside land regions.
	/// </summary>
	public static readonly string InlandWatersTerrainTypeName = "InlandWaters";

	/// <summary>
	/// Part of the name of the forest terrain types.
	/// </summary>
	public static readonly string ForestTerrainTypeName = "Forest";

	private Dictionary<WorldPosition, short> riverIdsByPosition;

	private IDatabase<TerrainTypeMapping> terrainTypeMappingDatabase;

	public World World { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.terrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>(false);
		serviceContainer.AddService<IWorldPositionningService>(this);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		if (game != null && game.World != null && game.World != this.World)
		{
			this.Load(game.World);
		}
	}

	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		this.Load(world);
	}

	/// <summary>
	/// Takes the world whose maps the queries read.
	/// </summary>
	public void Load(World world)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}

		this.World = world;
		this.riverIdsByPosition = null;
	}

	/// <summary>
	/// Called by the server once a turn has ended: the towers' cover follows the districts built
	/// or lost during the turn.
	/// </summary>
	public void OnServerTurnEnded()
	{
		this.RefreshDefensiveTowerMapForEveryone();
	}

	/// <summary>
	/// Called by a client at the end of its turn: its own game's tower cover follows the districts
	/// as the server's does.
	/// </summary>
	public void OnClientEndTurn()
	{
		this.RefreshDefensiveTowerMapForEveryone();
	}

	public byte GetAnomalyType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Anomalies, position);
	}

	public StaticString GetAnomalyTypeMappingName(byte terrainType)
	{
		Map<AnomalyTypeDefinition> table = this.GetMap<Map<AnomalyTypeDefinition>>(WorldAtlas.Tables.Anomalies);
		StaticString name = StaticString.Empty;
		if (table == null || table.Data == null || !table.Data.TryGetValue(terrainType, ref name))
		{
			return StaticString.Empty;
		}

		return name;
	}

	public Army GetArmyAtPosition(WorldPosition worldPosition)
	{
		return this.GetValue<Army>(WorldAtlas.Maps.Armies, worldPosition);
	}

	/// <summary>
	/// The armies that an attack from attackerPosition toward attackDirection draws into the
	/// encounter: on the attacker's tile, on the attacked tile, and on the two tiles next to both.
	/// </summary>
	public IEnumerable<Army> GetArmiesInEncounterZone(WorldPosition attackerPosition, WorldOrientation attackDirection)
	{
		WorldPosition[] zone = new WorldPosition[]
		{
			attackerPosition,
			this.GetNeighbourTile(attackerPosition, attackDirection, 1),
			this.GetNeighbourTile(attackerPosition, attackDirection.Rotate(1), 1),
			this.GetNeighbourTile(attackerPosition, attackDirection.Rotate(-1), 1)
		};
		for (int index = 0; index < zone.Length; index++)
		{
			Army army = this.GetArmyAtPosition(zone[index]);
			if (army != null)
			{
				yield return army;
			}
		}
	}

	public byte GetBiomeType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Biomes, position);
	}

	/// <summary>
	/// The name of the biome type of that number in the world's biome table (by the number each
	/// entry holds).
	/// </summary>
	public StaticString GetBiomeTypeMappingName(byte biomeType)
	{
		Map<BiomeTypeName> table = this.GetMap<Map<BiomeTypeName>>(WorldAtlas.Tables.Biomes);
		if (table != null && table.Data != null)
		{
			for (int index = 0; index < table.Data.Length; index++)
			{
				if (table.Data[index] != null && table.Data[index].TypeValue == biomeType)
				{
					return table.Data[index].Value;
				}
			}
		}

		return StaticString.Empty;
	}

	public Vector2 GetDirection(WorldPosition worldPosition, WorldPosition lookAtWorldPosition)
	{
		WorldParameters worldParameters = this.World.WorldParameters;
		return WorldPosition.GetDirection(worldPosition, lookAtWorldPosition, worldParameters.IsCyclicWorld, worldParameters.Columns);
	}

	public int GetDistance(WorldPosition left, WorldPosition right)
	{
		WorldParameters worldParameters = this.World.WorldParameters;
		return WorldPosition.GetDistance(left, right, worldParameters.IsCyclicWorld, worldParameters.Columns);
	}

	public District GetDistrict(WorldPosition worldPosition)
	{
		return this.GetValue<District>(WorldAtlas.Maps.Districts, worldPosition);
	}

	/// <summary>
	/// The bits (Empire.Bits) of the empires that have explored the tile.
	/// </summary>
	public int GetExplorationBits(WorldPosition position)
	{
		return (ushort)this.GetValue<short>(WorldAtlas.Maps.Exploration, position);
	}

	/// <summary>
	/// The tile distance steps away toward direction, wrapped on a cyclic world; Invalid when it
	/// falls off the map.
	/// </summary>
	public WorldPosition GetNeighbourTile(WorldPosition worldPosition, WorldOrientation direction, int distance = 1)
	{
		return WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(worldPosition, direction, distance), this.World.WorldParameters);
	}

	/// <summary>
	/// The tile distance steps away toward direction, wrapped around both the columns and the
	/// rows, whatever the world's shape.
	/// </summary>
	public WorldPosition GetNeighbourTileFullCyclic(WorldPosition positionInWorldReference, WorldOrientation direction, int distance = 1)
	{
		WorldPosition neighbour = WorldPosition.GetNeighbourTile(positionInWorldReference, direction, distance);
		int rows = this.World.WorldParameters.Rows;
		int columns = this.World.WorldParameters.Columns;
		return new WorldPosition(((neighbour.Row % rows) + rows) % rows, ((neighbour.Column % columns) + columns) % columns);
	}

	public WorldOrientation GetOrientation(WorldPosition worldPosition, WorldPosition lookAtWorldPosition)
	{
		WorldParameters worldParameters = this.World.WorldParameters;
		return WorldPosition.GetOrientation(worldPosition, lookAtWorldPosition, worldParameters.IsCyclicWorld, worldParameters.Columns);
	}

	public PointOfInterest GetPointOfInterest(WorldPosition worldPosition)
	{
		return this.GetValue<PointOfInterest>(WorldAtlas.Maps.PointOfInterest, worldPosition);
	}

	public Region GetRegion(WorldPosition position)
	{
		if (!this.IsOnMap(position))
		{
			return null;
		}

		return this.GetRegion(this.GetRegionIndex(position));
	}

	public Region GetRegion(int regionIndex)
	{
		if (this.World == null || this.World.Regions == null || regionIndex < 0 || regionIndex >= this.World.Regions.Length)
		{
			return null;
		}

		return this.World.Regions[regionIndex];
	}

	/// <summary>
	/// The index of the tile's region in World.Regions; -1 off the map.
	/// </summary>
	public short GetRegionIndex(WorldPosition position)
	{
		GridMap<short> regions = this.GetMap<GridMap<short>>(WorldAtlas.Maps.Regions);
		if (regions == null || !this.IsOnMap(position))
		{
			return -1;
		}

		return regions.GetValue(position.Row, position.Column);
	}

	/// <summary>
	/// The id of the river that runs through the tile; -1 for none.
	/// </summary>
	public short GetRiverId(WorldPosition position)
	{
		if (this.riverIdsByPosition == null)
		{
			this.riverIdsByPosition = new Dictionary<WorldPosition, short>();
			Map<WorldRiver> rivers = this.GetMap<Map<WorldRiver>>(WorldAtlas.Tables.Rivers);
			if (rivers != null && rivers.Data != null)
			{
				foreach (WorldRiver river in rivers.Data)
				{
					if (river == null || river.RiverPositions == null)
					{
						continue;
					}

					foreach (WorldPosition riverPosition in river.RiverPositions)
					{
						this.riverIdsByPosition[riverPosition] = river.Id;
					}
				}
			}
		}

		short riverId;
		return this.riverIdsByPosition.TryGetValue(position, out riverId) ? riverId : (short)-1;
	}

	public WorldRiver GetRiver(short riverId)
	{
		Map<WorldRiver> rivers = this.GetMap<Map<WorldRiver>>(WorldAtlas.Tables.Rivers);
		if (rivers != null && rivers.Data != null)
		{
			foreach (WorldRiver river in rivers.Data)
			{
				if (river != null && river.Id == riverId)
				{
					return river;
				}
			}
		}

		return null;
	}

	public StaticString GetRiverTypeMappingName(short riverId)
	{
		WorldRiver river = this.GetRiver(riverId);
		return river == null ? StaticString.Empty : river.RiverTypeName;
	}

	public byte GetTerrainType(WorldPosition position)
	{
		return this.GetValue<byte>(WorldAtlas.Maps.Terrain, position);
	}

	public sbyte GetTerrainHeight(WorldPosition position)
	{
		return this.GetValue<sbyte>(WorldAtlas.Maps.Relief, position);
	}

	public StaticString GetTerrainTypeMappingName(byte terrainType)
	{
		Map<TerrainTypeName> table = this.GetMap<Map<TerrainTypeName>>(WorldAtlas.Tables.Terrains);
		StaticString name = StaticString.Empty;
		if (table == null || table.Data == null || !table.Data.TryGetValue(terrainType, ref name) || name == null)
		{
			return StaticString.Empty;
		}

		return name;
	}

	public bool HasRidge(WorldPosition position)
	{
		return this.GetValue<bool>(WorldAtlas.Maps.Ridges, position);
	}

	/// <summary>
	/// Adds what inputArmy sees and may attack: the armies (not under a friendly banner) and cities
	/// of the empire of index targetEmpireIndex (-1: of every other empire) and, when asked, the
	/// points of interest, on the tiles within the army's vision range (within the region of
	/// index regionRestriction, unless it is -1). True when it added any.
	/// </summary>
	public bool TryGetListOfTargetInRange(Army inputArmy, int targetEmpireIndex, bool addPointsOfInterest, int regionRestriction, ref List<IWorldPositionable> targetList)
	{
		if (inputArmy == null)
		{
			throw new ArgumentNullException("inputArmy");
		}

		if (targetList == null)
		{
			targetList = new List<IWorldPositionable>();
		}

		if (!this.IsOnMap(inputArmy.WorldPosition))
		{
			return false;
		}

		int count = targetList.Count;
		int range = Math.Max(1, inputArmy.LineOfSightVisionRange);
		foreach (WorldPosition position in WorldPosition.ParseTilesInRange(inputArmy.WorldPosition, range, this.World.WorldParameters))
		{
			if (position == inputArmy.WorldPosition || (regionRestriction >= 0 && this.GetRegionIndex(position) != regionRestriction))
			{
				continue;
			}

			Army army = this.GetArmyAtPosition(position);
			if (army != null && this.IsTargetEmpire(army.Empire, inputArmy.Empire, targetEmpireIndex) && !WorldPositionning.IsUnderFriendlyBanner(army))
			{
				targetList.Add(army);
			}

			District district = this.GetDistrict(position);
			if (district != null && district.City != null && district.WorldPosition == district.City.WorldPosition && this.IsTargetEmpire(district.City.Empire, inputArmy.Empire, targetEmpireIndex))
			{
				targetList.Add(district.City);
			}

			if (addPointsOfInterest)
			{
				PointOfInterest pointOfInterest = this.GetPointOfInterest(position);
				if (pointOfInterest != null)
				{
					targetList.Add(pointOfInterest);
				}
			}
		}

		return targetList.Count > count;
	}

	/// <summary>
	/// True when an extension district can be built on the tile now: it is constructible for
	/// extensions and no army stands there (unless instant, for a district that pushes it away).
	/// </summary>
	public bool IsExtensionConstructible(WorldPosition worldPosition, bool instant = false)
	{
		if (!this.IsConstructible(worldPosition, WorldPositionning.PreventsDistrictTypeExtensionConstruction, 0))
		{
			return false;
		}

		return instant || this.GetArmyAtPosition(worldPosition) == null;
	}

	/// <summary>
	/// True when a district can be built on the tile: on the map, on land, without ridge, district
	/// or point of interest, and explored by one of the empires of bits (unless bits is 0).
	/// </summary>
	public bool IsConstructible(WorldPosition position, int bits = 0)
	{
		return this.IsBuildable(position, bits) && this.GetPointOfInterest(position) == null;
	}

	/// <summary>
	/// Same as IsConstructible, but a point of interest stands in the way only when its property
	/// pointOfInterestTemplateProperty says so.
	/// </summary>
	public bool IsConstructible(WorldPosition position, StaticString pointOfInterestTemplateProperty, int bits = 0)
	{
		if (!this.IsBuildable(position, bits))
		{
			return false;
		}

		PointOfInterest pointOfInterest = this.GetPointOfInterest(position);
		string value;
		return pointOfInterest == null || pointOfInterest.PointOfInterestDefinition == null || !pointOfInterest.PointOfInterestDefinition.TryGetValue(pointOfInterestTemplateProperty, out value) || !string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Water: the tiles of ocean regions and the lakes (terrain types of inland waters).
	/// </summary>
	public bool IsWaterTile(WorldPosition position)
	{
		if (!this.IsOnMap(position))
		{
			return false;
		}

		if (this.IsOceanTile(position))
		{
			return true;
		}

		string terrainTypeName = this.GetTerrainTypeMappingName(this.GetTerrainType(position));
		return terrainTypeName != null && terrainTypeName.IndexOf(WorldPositionning.InlandWatersTerrainTypeName, StringComparison.Ordinal) >= 0;
	}

	public bool IsOceanTile(WorldPosition position)
	{
		Region region = this.GetRegion(position);
		return region != null && region.IsOcean;
	}

	/// <summary>
	/// A water tile that the water state map says frozen (World.WaterStateFrozen).
	/// </summary>
	public bool IsFrozenWaterTile(WorldPosition position)
	{
		return this.IsWaterTile(position) && this.GetValue<byte>(WorldAtlas.Maps.WaterState, position) == World.WaterStateFrozen;
	}

	public bool IsForestTile(WorldPosition position)
	{
		if (!this.IsOnMap(position))
		{
			return false;
		}

		string terrainTypeName = this.GetTerrainTypeMappingName(this.GetTerrainType(position));
		return terrainTypeName != null && terrainTypeName.IndexOf(WorldPositionning.ForestTerrainTypeName, StringComparison.Ordinal) >= 0;
	}

	/// <summary>
	/// True when the mapping of the tile's terrain type lays the descriptor tag on what stands
	/// there (a sample of one of its layers).
	/// </summary>
	public bool ContainsTerrainTag(WorldPosition position, string tag)
	{
		if (!this.IsOnMap(position) || string.IsNullOrEmpty(tag) || this.terrainTypeMappingDatabase == null)
		{
			return false;
		}

		TerrainTypeMapping terrainTypeMapping;
		StaticString terrainTypeName = this.GetTerrainTypeMappingName(this.GetTerrainType(position));
		if (StaticString.IsNullOrEmpty(terrainTypeName) || !this.terrainTypeMappingDatabase.TryGetValue(terrainTypeName, out terrainTypeMapping) || terrainTypeMapping.Layers == null)
		{
			return false;
		}

		foreach (SimulationLayer layer in terrainTypeMapping.Layers)
		{
			if (layer == null || layer.Samples == null)
			{
				continue;
			}

			foreach (SimulationLayer.Sample sample in layer.Samples)
			{
				if (sample != null && sample.Value == tag)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// True when the towers of empire (of any empire, when null) fire on the tile.
	/// </summary>
	public bool HasRetaliationFor(WorldPosition position, Empire empire = null)
	{
		int bits = (ushort)this.GetValue<short>(WorldAtlas.Maps.DefensiveTower, position);
		return empire == null ? bits != 0 : (bits & empire.Bits) != 0;
	}

	/// <summary>
	/// True when a city can work the tile: on the map, without ridge or district, and explored by
	/// one of the empires of bits (unless bits is 0).
	/// </summary>
	public bool IsExploitable(WorldPosition position, int bits = 0)
	{
		return this.IsOnMap(position) && !this.HasRidge(position) && this.GetDistrict(position) == null && this.IsExploredBy(position, bits);
	}

	/// <summary>
	/// Marks anew in the defensive tower map the tiles the empire's towers fire on: the tiles of
	/// its districts that carry DefensiveTowerDescriptor and their neighbours.
	/// </summary>
	public void RefreshDefensiveTowerMap(MajorEmpire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		GridMap<District> districts = this.GetMap<GridMap<District>>(WorldAtlas.Maps.Districts);
		GridMap<short> towers = this.GetDefensiveTowerMap();
		if (towers == null)
		{
			return;
		}

		int bits = empire.Bits;
		for (int row = 0; row < towers.Height; row++)
		{
			for (int column = 0; column < towers.Width; column++)
			{
				towers.SetValue(row, column, (short)(towers.GetValue(row, column) & ~bits));
			}
		}

		if (districts == null)
		{
			return;
		}

		for (int row = 0; row < districts.Height; row++)
		{
			for (int column = 0; column < districts.Width; column++)
			{
				District district = districts.GetValue(row, column);
				if (district == null || district.Empire == null || district.Empire.Index != empire.Index || district.SimulationObject == null || !district.SimulationObject.Tags.Contains(WorldPositionning.DefensiveTowerDescriptor))
				{
					continue;
				}

				foreach (WorldPosition covered in WorldPosition.ParseTilesInRange(new WorldPosition(row, column), 1, this.World.WorldParameters))
				{
					towers.SetValue(covered.Row, covered.Column, (short)(towers.GetValue(covered.Row, covered.Column) | bits));
				}
			}
		}
	}

	public void RefreshDefensiveTowerMapForEveryone()
	{
		if (this.Game == null || this.Game.Empires == null)
		{
			return;
		}

		foreach (Empire empire in this.Game.Empires)
		{
			MajorEmpire majorEmpire = empire as MajorEmpire;
			if (majorEmpire != null)
			{
				this.RefreshDefensiveTowerMap(majorEmpire);
			}
		}
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.World = null;
		this.riverIdsByPosition = null;
	}

	private static bool IsUnderFriendlyBanner(Army army)
	{
		if (army.Hero != null && army.Hero.IsSkillUnlocked(WorldPositionning.FriendlyBannerSkill))
		{
			return true;
		}

		for (int index = 0; index < army.StandardUnits.Count; index++)
		{
			if (army.StandardUnits[index].SimulationObject.Tags.Contains(WorldPositionning.FriendlyBannerDescriptor))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The defensive tower map of the world, made (empty) the first time it is needed.
	/// </summary>
	private GridMap<short> GetDefensiveTowerMap()
	{
		if (this.World == null || this.World.Atlas == null)
		{
			return null;
		}

		GridMap<short> towers = this.GetMap<GridMap<short>>(WorldAtlas.Maps.DefensiveTower);
		if (towers == null)
		{
			WorldParameters worldParameters = this.World.WorldParameters;
			towers = new GridMap<short>(WorldAtlas.Maps.DefensiveTower, worldParameters.Columns, worldParameters.Rows, new short[worldParameters.Columns * worldParameters.Rows]);
			this.World.Atlas.RegisterMapInstance<GridMap<short>>(towers);
		}

		return towers;
	}

	private T GetMap<T>(StaticString mapID) where T : class, IMap
	{
		if (this.World == null || this.World.Atlas == null)
		{
			return null;
		}

		return this.World.Atlas.GetMap(mapID) as T;
	}

	/// <summary>
	/// The tile's value in that grid map; the default value off the map or when the world has no
	/// such map.
	/// </summary>
	private T GetValue<T>(StaticString mapID, WorldPosition position)
	{
		GridMap<T> map = this.GetMap<GridMap<T>>(mapID);
		if (map == null || !this.IsOnMap(position) || !map.Contains(position.Row, position.Column))
		{
			return default(T);
		}

		return map.GetValue(position.Row, position.Column);
	}

	private bool IsBuildable(WorldPosition position, int bits)
	{
		return this.IsOnMap(position) && !this.IsWaterTile(position) && !this.HasRidge(position) && this.GetDistrict(position) == null && this.IsExploredBy(position, bits);
	}

	private bool IsExploredBy(WorldPosition position, int bits)
	{
		return bits == 0 || (this.GetExplorationBits(position) & bits) != 0;
	}

	private bool IsOnMap(WorldPosition position)
	{
		return this.World != null && position.IsValid && position.Row < this.World.WorldParameters.Rows && position.Column < this.World.WorldParameters.Columns;
	}

	/// <summary>
	/// True when owner is the empire of index targetEmpireIndex, or any empire but self's when
	/// targetEmpireIndex is -1.
	/// </summary>
	private bool IsTargetEmpire(Empire owner, Empire self, int targetEmpireIndex)
	{
		if (owner == null)
		{
			return false;
		}

		if (targetEmpireIndex >= 0)
		{
			return owner.Index == targetEmpireIndex;
		}

		return self == null || owner.Index != self.Index;
	}
}
