using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The pathfinding of the game (IPathfindingService): runs the searches of PathfindingAStar on the
/// world's hexagon grid and answers the rules they rest on. A tile asks for the movement capacity
/// of its kind (Ground on land, Water on open water, FrozenWater on ice; Air goes everywhere);
/// entering it costs what the PathfindingRule of its terrain says (the rule named after the
/// terrain type, else the "Default" rule, else 1 movement point), or what the search's world
/// context puts on that tile; embarking spends the rest of the turn's movement unless the empire
/// embarks for free. Armies of others bar their tile, the searching army's own empire's armies
/// only forbid stopping there. The tiles' kinds, heights, ridges and armies come from the game's
/// IWorldPositionningService (without one, every tile is flat land).
/// </summary>
[Diagnostics.Tag("Pathfinding")]
public partial class PathfindingManager : GameAncillary, IService, IPathfindingService
{
	/// <summary>
	/// The rule of the tiles whose terrain has none of its own.
	/// </summary>
	public static readonly StaticString DefaultRuleName = new StaticString("Default");

	private PathfindingAStar pathfindingAStar;

	private World world;

	private IDatabase<PathfindingRule> pathfindingRuleDatabase;

	public event EventHandler<EventArgs> PathfindingServiceReady;

	public bool IsReady { get; private set; }

	private IWorldPositionningService WorldPositionningService
	{
		get
		{
			if (this.Game == null)
			{
				return null;
			}

			return this.Game.Services.GetService<IWorldPositionningService>();
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.pathfindingRuleDatabase = Databases.GetDatabase<PathfindingRule>(false);
		serviceContainer.AddService<IPathfindingService>(this);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		if (!this.IsReady && game != null && game.World != null)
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
	/// Builds the search grid of the world (and its ground connectivity, which asks this service),
	/// then tells that the service is ready.
	/// </summary>
	public void Load(World world)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}

		this.world = world;
		this.pathfindingAStar = new PathfindingAStar(world, this.GetMinimumTransitionCost());
		this.pathfindingAStar.Load();
		this.IsReady = true;
		if (this.PathfindingServiceReady != null)
		{
			this.PathfindingServiceReady(this, EventArgs.Empty);
		}
	}

	public PathfindingResult FindLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, PathfindingWorldContext searchArea = null, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (!this.CanSearchFrom(pathfindingContextProvider, start))
		{
			return null;
		}

		return this.pathfindingAStar.FindLocation(start, pathfindingContextProvider.GenerateContext(), stopPredicate, searchArea, flags);
	}

	public PathfindingResult FindPath(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, WorldPosition goal, PathfindingManager.RequestMode requestMode = PathfindingManager.RequestMode.Default, PathfindingWorldContext worldContext = null, PathfindingFlags flags = PathfindingFlags.None, PathfindingAStar.StopPredicate stopPredicate = null)
	{
		if (!this.CanSearchFrom(pathfindingContextProvider, start) || !this.IsOnMap(goal))
		{
			return null;
		}

		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		pathfindingContext.RequestMode = requestMode;
		pathfindingContext.Goal = goal;
		return this.pathfindingAStar.FindPath(start, goal, pathfindingContext, stopPredicate, worldContext, flags);
	}

	public void FillWithValidLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, ref List<WorldPosition> validPositions, PathfindingWorldContext pathfindingWorldContext = null, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (validPositions == null)
		{
			validPositions = new List<WorldPosition>();
		}

		if (!this.CanSearchFrom(pathfindingContextProvider, start))
		{
			return;
		}

		this.pathfindingAStar.FillWithValidLocation(start, pathfindingContextProvider.GenerateContext(), stopPredicate, pathfindingWorldContext, flags, ref validPositions);
	}

	/// <summary>
	/// The movement points that entering the tile costs: by the rule of its terrain, plus the
	/// movement cost modifiers that world effects lay on it.
	/// </summary>
	public float GetTileCost(WorldPosition position, PathfindingMovementCapacity movementCapacity, MajorEmpire referenceEmpire)
	{
		PathfindingRule rule = this.GetTerrainRule(position);
		float cost = (rule == null) ? 1f : rule.GetCost(movementCapacity, this.GetTerrainHeight(position));
		IWorldEffectService worldEffectService = (this.Game == null) ? null : this.Game.Services.GetService<IWorldEffectService>();
		if (worldEffectService != null && !float.IsPositiveInfinity(cost))
		{
			foreach (float modifier in worldEffectService.GetWorldPositionMovementCostModifiers(position))
			{
				cost += modifier;
			}

			cost = Math.Max(cost, 0f);
		}

		return cost;
	}

	/// <summary>
	/// The capacity a unit needs to enter the tile: Water on open water, FrozenWater on ice (Water
	/// again when frozen waters are ignored), Ground on land.
	/// </summary>
	public PathfindingMovementCapacity GetTileMovementCapacity(WorldPosition position, PathfindingFlags flags = PathfindingFlags.None)
	{
		IWorldPositionningService worldPositionningService = this.WorldPositionningService;
		if (worldPositionningService == null || !worldPositionningService.IsWaterTile(position))
		{
			return PathfindingMovementCapacity.Ground;
		}

		if ((flags & PathfindingFlags.IgnoreFrozenWaters) == 0 && worldPositionningService.IsFrozenWaterTile(position))
		{
			return PathfindingMovementCapacity.FrozenWater;
		}

		return PathfindingMovementCapacity.Water;
	}

	/// <summary>
	/// The movement points of a turn where the tile lies: the ones on water for a unit afloat,
	/// else the ones on land.
	/// </summary>
	public float GetMaximumMovementPoints(WorldPosition position, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None)
	{
		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		if (this.GetTileMovementCapacity(position, flags) == PathfindingMovementCapacity.Water)
		{
			return pathfindingContext.MaximumMovementPointsOnWater;
		}

		return pathfindingContext.MaximumMovementPointsOnLand;
	}

	public float GetTransitionCost(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null)
	{
		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		if (!this.IsTransitionPassable(start, goal, pathfindingContext, flags, worldContext))
		{
			return float.PositiveInfinity;
		}

		float cost = this.GetTileCost(goal, pathfindingContext.MovementCapacities, pathfindingContext.Empire as MajorEmpire);
		PathfindingRule additionalRule = this.GetAdditionalRule(goal, worldContext);
		if (additionalRule != null)
		{
			float additionalCost = additionalRule.GetCost(pathfindingContext.MovementCapacities, this.GetTerrainHeight(goal));
			cost = additionalRule.IsTerrainCostOverrided(pathfindingContext.MovementCapacities) ? additionalCost : cost + additionalCost;
		}

		// Embarking (from land onto open water) spends what is left of the turn's movement, unless
		// the empire embarks for free.
		if (!pathfindingContext.CanFreeEmbark && (pathfindingContext.MovementCapacities & PathfindingMovementCapacity.Air) == 0 && this.GetTileMovementCapacity(start, flags) != PathfindingMovementCapacity.Water && this.GetTileMovementCapacity(goal, flags) == PathfindingMovementCapacity.Water)
		{
			cost = Math.Max(cost, pathfindingContext.CurrentMovementRatio * pathfindingContext.MaximumMovementPointsOnWater);
		}

		return cost;
	}

	public float GetTransitionCost(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (!this.IsTransitionPassable(start, goal, movementCapacity, flags))
		{
			return float.PositiveInfinity;
		}

		return this.GetTileCost(goal, movementCapacity, null);
	}

	/// <summary>
	/// True when goal is next to start and can be entered: passable for the context, and not
	/// held by an army of another owner unless armies are ignored.
	/// </summary>
	public bool IsTransitionPassable(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null)
	{
		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		if (!this.IsNextTo(start, goal) || !this.IsTilePassable(goal, pathfindingContext, flags, worldContext))
		{
			return false;
		}

		if ((flags & PathfindingFlags.IgnoreArmies) == 0)
		{
			Army army = this.GetArmyAtPosition(goal);
			if (army != null && army.GUID != pathfindingContext.OwnerGUID && !PathfindingManager.IsSameEmpire(army, pathfindingContext))
			{
				return false;
			}
		}

		return true;
	}

	public bool IsTransitionPassable(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None)
	{
		return this.IsNextTo(start, goal) && this.IsTilePassable(goal, movementCapacity, flags);
	}

	public bool IsTilePassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null)
	{
		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		if (!this.IsTilePassable(tilePosition, pathfindingContext.MovementCapacities, flags))
		{
			return false;
		}

		PathfindingRule additionalRule = this.GetAdditionalRule(tilePosition, worldContext);
		return additionalRule == null || !float.IsPositiveInfinity(additionalRule.GetCost(pathfindingContext.MovementCapacities, this.GetTerrainHeight(tilePosition)));
	}

	/// <summary>
	/// True when the tile is on the map, the capacities allow its kind (or capacities are ignored),
	/// no ridge bars it to those that don't fly, and its terrain's cost is finite.
	/// </summary>
	public bool IsTilePassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (!this.IsOnMap(tilePosition))
		{
			return false;
		}

		bool flies = (movementCapacity & PathfindingMovementCapacity.Air) != 0;
		if ((flags & PathfindingFlags.IgnoreMovementCapacities) == 0 && !flies && (movementCapacity & this.GetTileMovementCapacity(tilePosition, flags)) == 0)
		{
			return false;
		}

		IWorldPositionningService worldPositionningService = this.WorldPositionningService;
		if (!flies && worldPositionningService != null && worldPositionningService.HasRidge(tilePosition))
		{
			return false;
		}

		return !float.IsPositiveInfinity(this.GetTileCost(tilePosition, movementCapacity, null));
	}

	/// <summary>
	/// True when the rules of the tile let a unit end its move there, and no other army stands
	/// on it (unless armies are ignored).
	/// </summary>
	public bool IsTileStopable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null)
	{
		PathfindingContext pathfindingContext = pathfindingContextProvider.GenerateContext();
		if (!this.IsTileStopable(tilePosition, pathfindingContext.MovementCapacities, flags))
		{
			return false;
		}

		PathfindingRule additionalRule = this.GetAdditionalRule(tilePosition, worldContext);
		if (additionalRule != null && !additionalRule.IsStopable(pathfindingContext.MovementCapacities))
		{
			return false;
		}

		if ((flags & PathfindingFlags.IgnoreArmies) == 0)
		{
			Army army = this.GetArmyAtPosition(tilePosition);
			if (army != null && army.GUID != pathfindingContext.OwnerGUID)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsTileStopable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None)
	{
		if (!this.IsOnMap(tilePosition))
		{
			return false;
		}

		PathfindingRule rule = this.GetTerrainRule(tilePosition);
		return rule == null || rule.IsStopable(movementCapacity);
	}

	public bool IsTileStopableAndPassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null)
	{
		return this.IsTilePassable(tilePosition, pathfindingContextProvider, flags, worldContext) && this.IsTileStopable(tilePosition, pathfindingContextProvider, flags, worldContext);
	}

	public bool IsTileStopableAndPassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None)
	{
		return this.IsTilePassable(tilePosition, movementCapacity, flags) && this.IsTileStopable(tilePosition, movementCapacity, flags);
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.pathfindingAStar = null;
		this.world = null;
		this.IsReady = false;
	}

	private static bool IsSameEmpire(Army army, PathfindingContext pathfindingContext)
	{
		return army.Empire != null && pathfindingContext.Empire != null && army.Empire.Index == pathfindingContext.Empire.Index;
	}

	private bool CanSearchFrom(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start)
	{
		if (pathfindingContextProvider == null)
		{
			throw new ArgumentNullException("pathfindingContextProvider");
		}

		return this.pathfindingAStar != null && this.IsOnMap(start);
	}

	private bool IsOnMap(WorldPosition position)
	{
		return this.world != null && position.IsValid && position.Row < this.world.WorldParameters.Rows && position.Column < this.world.WorldParameters.Columns;
	}

	private bool IsNextTo(WorldPosition start, WorldPosition goal)
	{
		return this.world != null && WorldPosition.GetDistance(start, goal, this.world.WorldParameters.IsCyclicWorld, this.world.WorldParameters.Columns) == 1;
	}

	private PathfindingRule GetAdditionalRule(WorldPosition position, PathfindingWorldContext worldContext)
	{
		if (worldContext == null)
		{
			return null;
		}

		return worldContext.GetTileContext(position).AdditionalRule;
	}

	private Army GetArmyAtPosition(WorldPosition position)
	{
		IWorldPositionningService worldPositionningService = this.WorldPositionningService;
		return worldPositionningService == null ? null : worldPositionningService.GetArmyAtPosition(position);
	}

	private int GetTerrainHeight(WorldPosition position)
	{
		IWorldPositionningService worldPositionningService = this.WorldPositionningService;
		return worldPositionningService == null ? 0 : worldPositionningService.GetTerrainHeight(position);
	}

	/// <summary>
	/// The rule named after the tile's terrain type, else the default rule (null when the game has
	/// no rules).
	/// </summary>
	private PathfindingRule GetTerrainRule(WorldPosition position)
	{
		if (this.pathfindingRuleDatabase == null)
		{
			return null;
		}

		PathfindingRule rule;
		IWorldPositionningService worldPositionningService = this.WorldPositionningService;
		if (worldPositionningService != null)
		{
			StaticString terrainTypeName = worldPositionningService.GetTerrainTypeMappingName(worldPositionningService.GetTerrainType(position));
			if (!StaticString.IsNullOrEmpty(terrainTypeName) && this.pathfindingRuleDatabase.TryGetValue(terrainTypeName, out rule))
			{
				return rule;
			}
		}

		if (this.pathfindingRuleDatabase.TryGetValue(PathfindingManager.DefaultRuleName, out rule))
		{
			return rule;
		}

		return null;
	}

	/// <summary>
	/// The lowest cost a tile can have, which keeps the search's estimate of the remaining way
	/// below the true cost: the cheapest rule, or 1 when there are none.
	/// </summary>
	private float GetMinimumTransitionCost()
	{
		float minimum = float.PositiveInfinity;
		if (this.pathfindingRuleDatabase != null)
		{
			foreach (PathfindingRule rule in this.pathfindingRuleDatabase.GetValues())
			{
				if (rule.DefaultCost > 0f)
				{
					minimum = Math.Min(minimum, rule.DefaultCost);
				}
			}
		}

		return float.IsPositiveInfinity(minimum) ? 1f : minimum;
	}
}
