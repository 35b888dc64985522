using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The map boosts of the heat wave (IMapBoostService). When a heat wave starts the season manager
/// calls SpawnMapBoosts, which asks the server (OrderSetMapBoostSpawn) to preselect spawn tiles with
/// a seed: in each land region, a share of the tiles is drawn with a weight equal to the tile's
/// attractiveness (the MapBoostAttractivenessRule named after the tile's terrain mapping; only tiles
/// where some boost definition may spawn count). DistributeMapBoosts then gives each spawn tile a
/// definition that may spawn on its terrain and posts them (OrderSpawnMapBoosts), whose processing
/// adds them (AddMapBoosts). The first army that steps on a boost takes its buff: the valid effects'
/// descriptors and experience go to its units for the definition's duration. When the heat wave
/// ends, OrderMapBoostRemoval asks for RemoveMapBoosts, which takes the effects back and removes
/// the boosts. The boosts on the map are its repository (IMapBoostRepositoryService).
/// </summary>
public class MapBoostManager : GameAncillary, IService, IMapBoostService, IMapBoostRepositoryService
{
	private readonly StaticString worldMapBoostSpawnTilePercentage = new StaticString("Gameplay/Ancillaries/MapBoost/WorldMapBoostSpawnTilePercentage");

	private readonly Dictionary<ulong, MapBoost> mapBoosts = new Dictionary<ulong, MapBoost>();

	private readonly List<WorldPosition> mapBoostSpawns = new List<WorldPosition>();

	private IDatabase<MapBoostDefinition> mapBoostDefinitionDatabase;

	private IDatabase<MapBoostAttractivenessRule> attractivenessDatabase;

	private IDatabase<SimulationDescriptor> simulationDescriptorDatabase;

	private IEventService eventService;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IWorldPositionningService worldPositionningService;

	private System.Random random = new System.Random();

	private EventHandler<MapBoostRepositoryChangeEventArgs> mapBoostRepositoryChange;

	public event EventHandler<MapBoostRepositoryChangeEventArgs> MapBoostRepositoryChange
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add
		{
			this.mapBoostRepositoryChange += value;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove
		{
			this.mapBoostRepositoryChange -= value;
		}
	}

	public int Count
	{
		get
		{
			return this.mapBoosts.Count;
		}
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			MapBoost mapBoost;
			return this.mapBoosts.TryGetValue(guid, out mapBoost) ? mapBoost : null;
		}
	}

	public Dictionary<ulong, MapBoost> MapBoosts
	{
		get
		{
			return this.mapBoosts;
		}
	}

	/// <summary>
	/// The orders of the map boosts are posted through the controller with id "server".
	/// </summary>
	private PlayerController PlayerController
	{
		get
		{
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = base.Game.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
			if (playerControllerRepositoryControl == null)
			{
				Diagnostics.LogError("Fail getting PlayerController !");
				return null;
			}
			return playerControllerRepositoryControl.GetPlayerControllerById(new StaticString("server"));
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		this.eventService = Services.GetService<IEventService>();
		if (this.eventService == null)
		{
			Diagnostics.LogError("Wasn't able to find the event service.");
		}
		this.mapBoostDefinitionDatabase = Databases.GetDatabase<MapBoostDefinition>(false);
		this.attractivenessDatabase = Databases.GetDatabase<MapBoostAttractivenessRule>(false);
		this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		serviceContainer.AddService<IMapBoostService>(this);
		serviceContainer.AddService<IMapBoostRepositoryService>(this);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		this.worldPositionningService = game.Services.GetService<IWorldPositionningService>();
		if (this.gameEntityRepositoryService == null || this.worldPositionningService == null)
		{
			Diagnostics.LogError("Wasn't able to find the game entity repository or the world positionning service.");
		}
	}

	/// <summary>
	/// Registers the boosts spawned by an OrderSpawnMapBoosts; a name that no definition holds is
	/// skipped.
	/// </summary>
	public void AddMapBoosts(GameEntityGUID[] GUIDs, string[] mapBoostDefinitionNames, WorldPosition[] positions)
	{
		for (int index = 0; index < positions.Length; index++)
		{
			MapBoostDefinition mapBoostDefinition;
			if (this.mapBoostDefinitionDatabase == null || !this.mapBoostDefinitionDatabase.TryGetValue(mapBoostDefinitionNames[index], out mapBoostDefinition))
			{
				Diagnostics.LogWarning("Cannot find the map boost definition '{0}'.", mapBoostDefinitionNames[index]);
				continue;
			}
			this.Register(new MapBoost(GUIDs[index], positions[index], mapBoostDefinition, this));
		}
	}

	/// <summary>
	/// The boosts whose buff an army of the empire holds.
	/// </summary>
	public IEnumerable<MapBoost> AsEnumerable(int empireIndex)
	{
		foreach (MapBoost mapBoost in this.mapBoosts.Values)
		{
			if (mapBoost.AffectedUnits != null && mapBoost.AffectedEmpireIndex == empireIndex)
			{
				yield return mapBoost;
			}
		}
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.mapBoosts.ContainsKey(guid);
	}

	public bool TryGetValue(GameEntityGUID guid, out MapBoost gameEntity)
	{
		return this.mapBoosts.TryGetValue(guid, out gameEntity);
	}

	public IEnumerator<MapBoost> GetEnumerator()
	{
		return this.mapBoosts.Values.GetEnumerator();
	}

	IEnumerator<KeyValuePair<ulong, MapBoost>> IEnumerable<KeyValuePair<ulong, MapBoost>>.GetEnumerator()
	{
		return this.mapBoosts.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.mapBoosts.Values.GetEnumerator();
	}

	public void Register(MapBoost mapBoost)
	{
		if (mapBoost == null)
		{
			throw new ArgumentNullException("mapBoost");
		}
		this.mapBoosts.Add(mapBoost.GUID, mapBoost);
		this.OnMapBoostRepositoryChange(MapBoostRepositoryChangeAction.Add, mapBoost.GUID);
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.Register(mapBoost);
		}
	}

	public void Unregister(MapBoost mapBoost)
	{
		if (mapBoost == null)
		{
			throw new ArgumentNullException("mapBoost");
		}
		this.Unregister(mapBoost.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		if (gameEntity == null)
		{
			throw new ArgumentNullException("gameEntity");
		}
		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		if (this.mapBoosts.Remove(guid))
		{
			this.OnMapBoostRepositoryChange(MapBoostRepositoryChangeAction.Remove, guid);
		}
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.Unregister(guid);
		}
	}

	/// <summary>
	/// Asks the server for a new preselection of the spawn tiles, with a seed that all the clients
	/// share.
	/// </summary>
	public void SpawnMapBoosts()
	{
		PlayerController playerController = this.PlayerController;
		if (playerController != null)
		{
			playerController.PostOrder(new OrderSetMapBoostSpawn(DateTime.Now.Millisecond));
		}
	}

	/// <summary>
	/// Replaces the spawn tiles by a weighted draw in each land region: the share of the region's
	/// tiles given by the registry, each draw picking a tile with a chance proportional to its
	/// attractiveness; a tile is drawn once at most, and tiles of no attractiveness never.
	/// </summary>
	public void PreselectMapBoostSpawns(int seed)
	{
		this.mapBoostSpawns.Clear();
		float percentage = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(this.worldMapBoostSpawnTilePercentage, 0.02f);
		this.random = new System.Random(seed);
		World world = base.Game.World;
		for (int regionIndex = 0; regionIndex < world.Regions.Length; regionIndex++)
		{
			Region region = world.Regions[regionIndex];
			if (region.IsOcean)
			{
				continue;
			}
			int[] attractiveness = new int[region.WorldPositions.Length];
			int regionAttractiveness = 0;
			for (int index = 0; index < region.WorldPositions.Length; index++)
			{
				attractiveness[index] = this.GetAttractiveness(region.WorldPositions[index]);
				regionAttractiveness += attractiveness[index];
			}
			int spawnCount = (int)(region.WorldPositions.Length * percentage);
			for (int draw = 0; draw < spawnCount && regionAttractiveness > 0; draw++)
			{
				int pick = this.random.Next(regionAttractiveness);
				for (int index = 0; index < region.WorldPositions.Length; index++)
				{
					pick -= attractiveness[index];
					if (pick < 0)
					{
						this.mapBoostSpawns.Add(region.WorldPositions[index]);
						regionAttractiveness -= attractiveness[index];
						attractiveness[index] = 0;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives each free spawn tile one of the definitions that may spawn on its terrain (drawn on from
	/// the preselection's seed), and posts them.
	/// </summary>
	public void DistributeMapBoosts()
	{
		List<WorldPosition> positions = new List<WorldPosition>();
		List<string> mapBoostDefinitionNames = new List<string>();
		for (int index = 0; index < this.mapBoostSpawns.Count; index++)
		{
			List<MapBoostDefinition> candidates = this.GetDefinitionsFor(this.mapBoostSpawns[index]);
			if (candidates.Count == 0 || this.GetMapBoostAtPosition(this.mapBoostSpawns[index]) != null)
			{
				continue;
			}
			positions.Add(this.mapBoostSpawns[index]);
			mapBoostDefinitionNames.Add(candidates[this.random.Next(candidates.Count)].Name.ToString());
		}
		PlayerController playerController = this.PlayerController;
		if (positions.Count > 0 && playerController != null)
		{
			playerController.PostOrder(new OrderSpawnMapBoosts(positions.ToArray(), mapBoostDefinitionNames.ToArray()));
		}
	}

	/// <summary>
	/// The army takes the boost's buff if it is still there: each unit gets the descriptors and the
	/// experience of the effects whose prerequisites the army's empire meets, and the boost counts
	/// down the definition's duration from now on.
	/// </summary>
	public void ApplyBoostToArmy(Army army, MapBoost boost)
	{
		if (army == null || boost == null || !boost.IsBuffAvailable || army.Empire == null)
		{
			return;
		}
		List<MapBoostEffect> effects;
		boost.MapBoostDefinition.GetValidEffects(army.Empire, out effects);
		List<Unit> units = new List<Unit>(army.Units);
		for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
		{
			Unit unit = units[unitIndex];
			for (int effectIndex = 0; effectIndex < effects.Count; effectIndex++)
			{
				foreach (SimulationDescriptor descriptor in this.GetDescriptors(effects[effectIndex]))
				{
					unit.AddDescriptor(descriptor, false);
				}
				if (effects[effectIndex].ExperienceReward > 0f)
				{
					unit.GainXp(effects[effectIndex].ExperienceReward, false, true);
				}
			}
			unit.AppliedBoosts.Add(boost.MapBoostDefinition.Name);
		}
		boost.AffectedUnits = units.ToArray();
		boost.AffectedEmpireIndex = army.Empire.Index;
		boost.CreateAffectedUnitsData();
		boost.RemainingTurns = boost.MapBoostDefinition.EffectDuration;
		boost.IsBuffAvailable = false;
		army.CheckMapBoostOnUnits();
		if (this.eventService != null)
		{
			this.eventService.Notify(new EventMapBoostApplied(army.Empire, army.GUID, boost.MapBoostDefinition));
		}
	}

	/// <summary>
	/// Takes back from the units the descriptors that the definition gives to the empire, and the
	/// boost's name; their armies tell the change.
	/// </summary>
	public void RemoveEffectFromUnits(MapBoostDefinition mapBoostDefinition, Unit[] units, Empire empire)
	{
		if (units == null || mapBoostDefinition == null)
		{
			return;
		}
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>(mapBoostDefinition.GetDescriptors(empire));
		List<Army> armies = new List<Army>();
		for (int index = 0; index < units.Length; index++)
		{
			Unit unit = units[index];
			if (unit == null || unit.SimulationObject == null)
			{
				continue;
			}
			for (int descriptorIndex = 0; descriptorIndex < descriptors.Count; descriptorIndex++)
			{
				if (descriptors[descriptorIndex] != null)
				{
					unit.RemoveDescriptor(descriptors[descriptorIndex]);
				}
			}
			unit.AppliedBoosts.Remove(mapBoostDefinition.Name);
			Army army = unit.Garrison as Army;
			if (army != null && !armies.Contains(army))
			{
				armies.Add(army);
			}
		}
		for (int index = 0; index < armies.Count; index++)
		{
			armies[index].CheckMapBoostOnUnits();
		}
	}

	/// <summary>
	/// The armies already standing on a boost when the boosts are spawned take it.
	/// </summary>
	public void CheckArmiesOverMapBoostAfterDistribution()
	{
		for (int index = 0; index < base.Game.Empires.Length; index++)
		{
			if (base.Game.Empires[index] is MajorEmpire)
			{
				DepartmentOfDefense departmentOfDefense = base.Game.Empires[index].GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.CheckArmiesOnMapBoost();
				}
			}
		}
	}

	public void OrderMapBoostRemoval()
	{
		PlayerController playerController = this.PlayerController;
		if (playerController != null && this.mapBoosts.Count > 0)
		{
			playerController.PostOrder(new OrderRemoveMapBoosts());
		}
	}

	/// <summary>
	/// Takes the effects of every boost back from the units that hold them, and removes the boosts.
	/// </summary>
	public void RemoveMapBoosts()
	{
		foreach (MapBoost mapBoost in this.mapBoosts.Values)
		{
			if (mapBoost.AffectedUnits != null && mapBoost.AffectedEmpireIndex >= 0 && mapBoost.AffectedEmpireIndex < base.Game.Empires.Length)
			{
				this.RemoveEffectFromUnits(mapBoost.MapBoostDefinition, mapBoost.AffectedUnits, base.Game.Empires[mapBoost.AffectedEmpireIndex]);
			}
			mapBoost.ClearAffectedUnits();
			if (this.gameEntityRepositoryService != null)
			{
				this.gameEntityRepositoryService.Unregister(mapBoost.GUID);
			}
		}
		this.mapBoosts.Clear();
		this.OnMapBoostRepositoryChange(MapBoostRepositoryChangeAction.Clear, 0UL);
	}

	public MapBoost GetMapBoostAtPosition(WorldPosition position)
	{
		foreach (MapBoost mapBoost in this.mapBoosts.Values)
		{
			if (mapBoost.WorldPosition == position)
			{
				return mapBoost;
			}
		}
		return null;
	}

	protected override void Releasing()
	{
		base.Releasing();
		this.mapBoosts.Clear();
		this.mapBoostSpawns.Clear();
		this.gameEntityRepositoryService = null;
		this.worldPositionningService = null;
		this.eventService = null;
	}

	private void OnMapBoostRepositoryChange(MapBoostRepositoryChangeAction action, ulong guid)
	{
		if (this.mapBoostRepositoryChange != null)
		{
			this.mapBoostRepositoryChange(this, new MapBoostRepositoryChangeEventArgs(action, guid));
		}
	}

	private int GetAttractiveness(WorldPosition worldPosition)
	{
		MapBoostAttractivenessRule rule;
		if (this.attractivenessDatabase == null || this.worldPositionningService == null || this.GetDefinitionsFor(worldPosition).Count == 0)
		{
			return 0;
		}
		StaticString terrainTypeMappingName = this.worldPositionningService.GetTerrainTypeMappingName(this.worldPositionningService.GetTerrainType(worldPosition));
		if (StaticString.IsNullOrEmpty(terrainTypeMappingName) || !this.attractivenessDatabase.TryGetValue(terrainTypeMappingName, out rule))
		{
			return 0;
		}
		return Math.Max(0, rule.Value);
	}

	private List<MapBoostDefinition> GetDefinitionsFor(WorldPosition worldPosition)
	{
		List<MapBoostDefinition> definitions = new List<MapBoostDefinition>();
		if (this.mapBoostDefinitionDatabase == null || this.worldPositionningService == null)
		{
			return definitions;
		}
		StaticString terrainTypeMappingName = this.worldPositionningService.GetTerrainTypeMappingName(this.worldPositionningService.GetTerrainType(worldPosition));
		foreach (MapBoostDefinition mapBoostDefinition in this.mapBoostDefinitionDatabase.GetValues())
		{
			if (mapBoostDefinition.TerrainTypeMappings != null && Array.IndexOf(mapBoostDefinition.TerrainTypeMappings, terrainTypeMappingName.ToString()) >= 0)
			{
				definitions.Add(mapBoostDefinition);
			}
		}
		return definitions;
	}

	private IEnumerable<SimulationDescriptor> GetDescriptors(MapBoostEffect effect)
	{
		if (effect.SimulationDescriptorReferences == null || this.simulationDescriptorDatabase == null)
		{
			yield break;
		}
		for (int index = 0; index < effect.SimulationDescriptorReferences.Length; index++)
		{
			SimulationDescriptor descriptor;
			if (this.simulationDescriptorDatabase.TryGetValue(effect.SimulationDescriptorReferences[index].Name, out descriptor))
			{
				yield return descriptor;
			}
		}
	}
}
