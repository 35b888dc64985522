using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The map of the game: its size and shape (WorldParameters), its atlas of per-tile maps
/// (terrain, regions, water state...), its regions and continents.
/// </summary>
public class World
{
	/// <summary>
	/// Water state of a tile in the WaterState map: liquid or frozen.
	/// </summary>
	public const byte WaterStateLiquid = 0;

	public const byte WaterStateFrozen = 1;

	/// <summary>
	/// The kind of water of a tile in the WaterType map.
	/// </summary>
	public enum WaterType : byte
	{
		None = 0,
		Ocean = 1,
		InlandWater = 2
	}

	public World(WorldParameters worldParameters, WorldAtlas atlas)
	{
		this.WorldParameters = worldParameters;
		this.Atlas = atlas;
		this.Regions = new Region[0];
		this.Continents = new Continent[0];
		this.TerrainTypeValuesByName = new Dictionary<StaticString, short>();
	}

	/// <summary>
	/// The seed the world of the game in progress was generated with (0 when it is not known): the
	/// seasons draw their durations from it, so that every client draws the same.
	/// </summary>
	public static int Seed { get; set; }

	public WorldAtlas Atlas { get; private set; }

	public Continent[] Continents { get; set; }

	public Region[] Regions { get; set; }

	/// <summary>
	/// Terrain type of each tile, as an index into the terrain table.
	/// </summary>
	public GridMap<byte> TerrainMap
	{
		get
		{
			if (this.Atlas == null)
			{
				return null;
			}
			return this.Atlas.GetMap(WorldAtlas.Maps.Terrain) as GridMap<byte>;
		}
	}

	/// <summary>
	/// The terrain table: the index of each terrain type name in the terrain map.
	/// </summary>
	public Dictionary<StaticString, short> TerrainTypeValuesByName { get; private set; }

	public WorldParameters WorldParameters { get; private set; }

	/// <summary>
	/// The terrain a tile will have once terraformed: the TerraformState map holds, for a tile that
	/// can be terraformed, the terrain type it becomes (0 when none).
	/// </summary>
	public bool TryGetTerraformMapping(WorldPosition worldPosition, out TerrainTypeMapping terrainTypeMapping)
	{
		terrainTypeMapping = null;
		if (this.Atlas == null || !worldPosition.IsValid)
		{
			return false;
		}
		GridMap<byte> terraformMap = this.Atlas.GetMap(WorldAtlas.Maps.TerraformState) as GridMap<byte>;
		if (terraformMap == null)
		{
			return false;
		}
		byte terrainType = terraformMap.GetValue(worldPosition);
		if (terrainType == 0)
		{
			return false;
		}
		foreach (KeyValuePair<StaticString, short> pair in this.TerrainTypeValuesByName)
		{
			if (pair.Value != terrainType)
			{
				continue;
			}
			IDatabase<TerrainTypeMapping> database = Databases.GetDatabase<TerrainTypeMapping>(false);
			return database != null && database.TryGetValue(pair.Key, out terrainTypeMapping);
		}
		return false;
	}

	/// <summary>
	/// Freezes the water tiles that lie within the range of a land tile.
	/// </summary>
	public void ComputeFreezingTiles(GridMap<byte> waterStateMap, int range)
	{
		if (waterStateMap == null || range <= 0)
		{
			return;
		}
		IWorldPositionningService worldPositionningService = this.GetWorldPositionningService();
		if (worldPositionningService == null)
		{
			return;
		}
		for (short row = 0; row < this.WorldParameters.Rows; row++)
		{
			for (short column = 0; column < this.WorldParameters.Columns; column++)
			{
				WorldPosition worldPosition = new WorldPosition(row, column);
				if (!worldPositionningService.IsWaterTile(worldPosition))
				{
					continue;
				}
				foreach (WorldPosition neighbour in WorldPosition.ParseTilesInRange(worldPosition, range, this.WorldParameters))
				{
					if (!worldPositionningService.IsWaterTile(neighbour))
					{
						waterStateMap.SetValue(worldPosition, World.WaterStateFrozen);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Thaws every frozen tile.
	/// </summary>
	public void ComputeUnfreezeTiles(GridMap<byte> waterStateMap)
	{
		if (waterStateMap == null)
		{
			return;
		}
		for (int row = 0; row < waterStateMap.Height; row++)
		{
			for (int column = 0; column < waterStateMap.Width; column++)
			{
				if (waterStateMap.GetValue(row, column) == World.WaterStateFrozen)
				{
					waterStateMap.SetValue(row, column, World.WaterStateLiquid);
				}
			}
		}
	}

	private IWorldPositionningService GetWorldPositionningService()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}
		return gameService.Game.Services.GetService<IWorldPositionningService>();
	}
}
