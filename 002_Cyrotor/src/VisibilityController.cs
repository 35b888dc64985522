using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities.Maps;

/// <summary>
/// The game's fog of war (IVisibilityService): what each empire sees, detects and has explored of the
/// world, from the lines of sight of its entities. The entities with a line of sight are those the game
/// entity repository holds; an entity sees the tiles within its vision range (and detects those within
/// its detection range) that no higher tile or fog hides, for its empire and the empires that infiltrate
/// it. The bits of each tile (one per empire) are kept in the world's atlas: the exploration map (saved
/// with the game), the visibility and detection maps (computed again). An entity says through its
/// accessibility level how others may see it.
/// </summary>
public class VisibilityController : GameAncillary, IService, IVisibilityService
{
	private readonly List<IGameEntityWithLineOfSight> lineOfSightEntities = new List<IGameEntityWithLineOfSight>();

	private readonly Dictionary<ulong, IGameEntityWithLineOfSight> lineOfSightEntitiesByGUID = new Dictionary<ulong, IGameEntityWithLineOfSight>();

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IWorldPositionningService worldPositionningService;

	private GridMap<short> explorationMap;

	private GridMap<short> visibilityMap;

	private GridMap<short> detectionMap;

	private int dirtyEmpireBits;

	public VisibilityController()
	{
		this.LineOfSightEntities = this.lineOfSightEntities.AsReadOnly();
	}

	public event VisibilityRefreshedEventHandler VisibilityRefreshed;

	/// <summary>
	/// How an entity shows to the other empires: Public entities are seen by every empire;
	/// StandardVisibilityIndependent ones by the empires whose vision covers their position;
	/// GlobalVisibilityIndependent ones (privateers) show, where seen, without the mark of their
	/// empire.
	/// </summary>
	public enum VisibilityAccessibility
	{
		Public,
		StandardVisibilityIndependent,
		GlobalVisibilityIndependent
	}

	public ReadOnlyCollection<IGameEntityWithLineOfSight> LineOfSightEntities { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVisibilityService>(this);
		yield return base.BindService<IGameEntityRepositoryService>(serviceContainer, delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
			this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		});
		yield return base.BindService<IWorldPositionningService>(serviceContainer, delegate(IWorldPositionningService service)
		{
			this.worldPositionningService = service;
		});
	}

	/// <summary>
	/// Takes the exploration map of the world (the save's) or gives it one, and new visibility and
	/// detection maps.
	/// </summary>
	public override IEnumerator OnWorldLoaded(World world)
	{
		yield return base.OnWorldLoaded(world);
		int width = world.WorldParameters.Columns;
		int height = world.WorldParameters.Rows;
		this.explorationMap = world.Atlas.GetMap(WorldAtlas.Maps.Exploration) as GridMap<short>;
		if (this.explorationMap == null || this.explorationMap.Width != width || this.explorationMap.Height != height)
		{
			if (this.explorationMap != null)
			{
				world.Atlas.RemoveMap(WorldAtlas.Maps.Exploration);
			}

			this.explorationMap = new GridMap<short>(WorldAtlas.Maps.Exploration, width, height, null);
			world.Atlas.RegisterMapInstance<GridMap<short>>(this.explorationMap);
		}

		this.visibilityMap = new GridMap<short>(WorldAtlas.Maps.PublicVisibility, width, height, null);
		world.Atlas.RegisterMapInstance<GridMap<short>>(this.visibilityMap);
		this.detectionMap = new GridMap<short>(WorldAtlas.Maps.PublicDetection, width, height, null);
		world.Atlas.RegisterMapInstance<GridMap<short>>(this.detectionMap);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.RefreshDirtyEmpires(-1);
	}

	public short GetWorldPositionVisibilityBits(WorldPosition worldPosition)
	{
		return VisibilityController.GetBits(this.visibilityMap, worldPosition);
	}

	public bool IsWorldPositionDetected(WorldPosition worldPosition, int bits)
	{
		return (VisibilityController.GetBits(this.detectionMap, worldPosition) & bits) != 0;
	}

	public bool IsWorldPositionDetectedFor(WorldPosition worldPosition, Empire empire)
	{
		return empire != null && this.IsWorldPositionDetected(worldPosition, empire.Bits);
	}

	public bool IsWorldPositionExploredFor(WorldPosition worldPosition, Empire empire)
	{
		return empire != null && this.IsWorldPositionExploredFor(worldPosition, empire.Bits);
	}

	public bool IsWorldPositionExploredFor(WorldPosition worldPosition, int bits)
	{
		return (VisibilityController.GetBits(this.explorationMap, worldPosition) & bits) != 0;
	}

	/// <summary>
	/// A tile hides what lies behind it from an observer whose eyes (its tile's height plus its own
	/// height) are lower than the tile, or, unless the fog is ignored, when a fog lies on it.
	/// </summary>
	public bool IsWorldPositionObstructingVision(WorldPosition observerPosition, WorldPosition tilePosition, int observerHeight, bool ignoreFog)
	{
		if (this.worldPositionningService == null)
		{
			return false;
		}

		if (this.worldPositionningService.GetTerrainHeight(tilePosition) > this.worldPositionningService.GetTerrainHeight(observerPosition) + observerHeight)
		{
			return true;
		}

		if (!ignoreFog && this.Game != null)
		{
			IWeatherService weatherService = this.Game.Services.GetService<IWeatherService>();
			WeatherDefinition weatherDefinition = (weatherService != null) ? weatherService.GetWeatherDefinitionAtPosition(tilePosition) : null;
			return weatherDefinition != null && weatherDefinition.Name == weatherDefinition.WeatherFog;
		}

		return false;
	}

	public bool IsWorldPositionVisible(WorldPosition worldPosition, int bits)
	{
		return (VisibilityController.GetBits(this.visibilityMap, worldPosition) & bits) != 0;
	}

	public bool IsWorldPositionVisibleFor(WorldPosition worldPosition, Empire empire)
	{
		return empire != null && this.IsWorldPositionVisible(worldPosition, empire.Bits);
	}

	/// <summary>
	/// Computes again the vision of the empire at once and tells it to the listeners.
	/// </summary>
	public void NotifyVisibilityHasChanged(Empire empire)
	{
		if (empire == null)
		{
			return;
		}

		this.dirtyEmpireBits |= empire.Bits;
		this.RefreshDirtyEmpires(0);
	}

	public void SetWorldPositionAsExplored(WorldPosition worldPosition, Empire empire, short bits)
	{
		if (empire != null)
		{
			bits |= (short)empire.Bits;
		}

		VisibilityController.AddBits(this.explorationMap, worldPosition, bits);
	}

	public void ShareExplorationMapBetweenEmpire(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		if (empireWhichProvides == null || empireWhichReceives == null || this.explorationMap == null)
		{
			return;
		}

		short[] data = this.explorationMap.Data;
		for (int index = 0; index < data.Length; index++)
		{
			if ((data[index] & empireWhichProvides.Bits) != 0)
			{
				data[index] |= (short)empireWhichReceives.Bits;
			}
		}

		this.NotifyVisibilityHasChanged(empireWhichReceives);
	}

	protected override void Releasing()
	{
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
			this.gameEntityRepositoryService = null;
		}

		this.lineOfSightEntities.Clear();
		this.lineOfSightEntitiesByGUID.Clear();
		this.worldPositionningService = null;
		this.explorationMap = null;
		this.visibilityMap = null;
		this.detectionMap = null;
		base.Releasing();
	}

	/// <summary>
	/// The empires whose entities moved, came or went since the last frame see again.
	/// </summary>
	protected virtual void Update()
	{
		if (this.visibilityMap == null)
		{
			return;
		}

		for (int index = 0; index < this.lineOfSightEntities.Count; index++)
		{
			if (this.lineOfSightEntities[index].LineOfSightDirty)
			{
				this.dirtyEmpireBits |= VisibilityController.GetVisionBits(this.lineOfSightEntities[index]);
			}
		}

		if (this.dirtyEmpireBits != 0)
		{
			this.RefreshDirtyEmpires(0);
		}
	}

	private static void AddBits(GridMap<short> map, WorldPosition worldPosition, short bits)
	{
		if (map != null && worldPosition.IsValid && map.Contains(worldPosition.Row, worldPosition.Column))
		{
			map.SetValue(worldPosition.Row, worldPosition.Column, (short)(map.GetValue(worldPosition.Row, worldPosition.Column) | bits));
		}
	}

	private static short GetBits(GridMap<short> map, WorldPosition worldPosition)
	{
		if (map == null || !worldPosition.IsValid || !map.Contains(worldPosition.Row, worldPosition.Column))
		{
			return 0;
		}

		return map.GetValue(worldPosition.Row, worldPosition.Column);
	}

	/// <summary>
	/// The empires an entity gives its vision to: its own and those that infiltrate it.
	/// </summary>
	private static int GetVisionBits(ILineOfSightEntity entity)
	{
		return ((entity.Empire != null) ? entity.Empire.Bits : 0) | entity.EmpireInfiltrationBits;
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		IGameEntityWithLineOfSight entity;
		switch (e.Action)
		{
		case GameEntityRepositoryChangeAction.Add:
			IGameEntity gameEntity;
			entity = (this.gameEntityRepositoryService.TryGetValue(e.GameEntityGuid, out gameEntity)) ? gameEntity as IGameEntityWithLineOfSight : null;
			if (entity != null && !this.lineOfSightEntitiesByGUID.ContainsKey(e.GameEntityGuid))
			{
				this.lineOfSightEntitiesByGUID.Add(e.GameEntityGuid, entity);
				this.lineOfSightEntities.Add(entity);
				entity.LineOfSightDirty = true;
			}

			break;
		case GameEntityRepositoryChangeAction.Remove:
			if (this.lineOfSightEntitiesByGUID.TryGetValue(e.GameEntityGuid, out entity))
			{
				this.lineOfSightEntitiesByGUID.Remove(e.GameEntityGuid);
				this.lineOfSightEntities.Remove(entity);
				this.dirtyEmpireBits |= VisibilityController.GetVisionBits(entity);
			}

			break;
		case GameEntityRepositoryChangeAction.Clear:
			foreach (IGameEntityWithLineOfSight cleared in this.lineOfSightEntities)
			{
				this.dirtyEmpireBits |= VisibilityController.GetVisionBits(cleared);
			}

			this.lineOfSightEntities.Clear();
			this.lineOfSightEntitiesByGUID.Clear();
			break;
		}
	}

	/// <summary>
	/// Computes again the vision of each empire of the game whose bit is dirty (or also in extraBits),
	/// then tells each of them to the listeners.
	/// </summary>
	private void RefreshDirtyEmpires(int extraBits)
	{
		int bits = this.dirtyEmpireBits | extraBits;
		this.dirtyEmpireBits = 0;
		if (this.Game == null || this.visibilityMap == null || this.Game.Empires == null)
		{
			return;
		}

		List<Empire> refreshed = new List<Empire>();
		foreach (Empire empire in this.Game.Empires)
		{
			if (empire == null || empire.Bits == 0 || (empire.Bits & bits) == 0 || empire.Bits > ushort.MaxValue)
			{
				continue;
			}

			this.RefreshEmpire(empire);
			refreshed.Add(empire);
		}

		for (int index = 0; index < this.lineOfSightEntities.Count; index++)
		{
			if ((VisibilityController.GetVisionBits(this.lineOfSightEntities[index]) & bits) != 0)
			{
				this.lineOfSightEntities[index].LineOfSightDirty = false;
			}
		}

		if (this.VisibilityRefreshed != null)
		{
			foreach (Empire empire in refreshed)
			{
				this.VisibilityRefreshed(this, new VisibilityRefreshedEventArgs(empire));
			}
		}
	}

	/// <summary>
	/// The empire sees (and explores) the tiles within the vision range of its active entities and
	/// detects those within their detection range, unless a tile between hides them.
	/// </summary>
	private void RefreshEmpire(Empire empire)
	{
		short bit = (short)empire.Bits;
		short[] visible = this.visibilityMap.Data;
		short[] detected = this.detectionMap.Data;
		for (int index = 0; index < visible.Length; index++)
		{
			visible[index] &= (short)~bit;
			detected[index] &= (short)~bit;
		}

		if (this.worldPositionningService == null)
		{
			return;
		}

		WorldParameters worldParameters = this.Game.World.WorldParameters;
		foreach (IGameEntityWithLineOfSight entity in this.lineOfSightEntities)
		{
			WorldPosition origin = entity.WorldPosition;
			if (!entity.LineOfSightActive || !origin.IsValid || (VisibilityController.GetVisionBits(entity) & bit) == 0)
			{
				continue;
			}

			int range = Math.Max(entity.LineOfSightVisionRange, entity.LineOfSightDetectionRange);
			for (int row = origin.Row - range; row <= origin.Row + range; row++)
			{
				for (int column = origin.Column - range - 1; column <= origin.Column + range + 1; column++)
				{
					WorldPosition position = WorldPosition.GetValidPosition(new WorldPosition(row, column), worldParameters);
					if (!position.IsValid || !this.visibilityMap.Contains(position.Row, position.Column))
					{
						continue;
					}

					int distance = this.worldPositionningService.GetDistance(origin, position);
					if (distance > range || this.IsHidden(entity, origin, position))
					{
						continue;
					}

					if (distance <= entity.LineOfSightVisionRange)
					{
						VisibilityController.AddBits(this.visibilityMap, position, bit);
						VisibilityController.AddBits(this.explorationMap, position, bit);
					}

					if (distance <= entity.LineOfSightDetectionRange)
					{
						VisibilityController.AddBits(this.detectionMap, position, bit);
					}
				}
			}
		}
	}

	/// <summary>
	/// Whether a tile on the way from the entity to the target (the target excluded) hides it.
	/// </summary>
	private bool IsHidden(ILineOfSightEntity entity, WorldPosition origin, WorldPosition target)
	{
		WorldPosition position = origin;
		for (int step = this.worldPositionningService.GetDistance(origin, target); step > 1; step--)
		{
			position = this.worldPositionningService.GetNeighbourTile(position, this.worldPositionningService.GetOrientation(position, target), 1);
			if (!position.IsValid || position == target)
			{
				return false;
			}

			if (this.IsWorldPositionObstructingVision(origin, position, entity.LineOfSightVisionHeight, entity.IgnoreFog))
			{
				return true;
			}
		}

		return false;
	}
}
