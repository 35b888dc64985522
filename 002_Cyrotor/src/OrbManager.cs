/*
 * Game-wide service that tracks orbs as a per-tile byte count in an atlas grid map, chooses spawn
 * tiles weighted by a per-tile attractiveness map, spreads orbs across them and lets armies
 * collect them. BindServices creates the spawn list and acquires services. LoadGame builds the
 * attractiveness map and ensures an orb map exists, and ReadXml restores saved spawns and counts.
 * Changes to spawns and counts are requested by posting orders through a fixed player controller,
 * while ApplyOrbsChange writes deltas into the map and raises OrbChange. Collection clears a tile,
 * pays major empires and raises OrbsCollected plus an event-service notification.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Xml.Serialization;

public class OrbManager : GameAncillary, Cyrotor.Xml.Serialization.IXmlSerializable, IService, IOrbService
{
    private Cyrotor.Unity.Event.IEventService eventService;
    private IWorldPositionningService worldPositionService;
    private Cyrotor.Unity.Framework.IDatabase<AttractivenessRule> attractivenessDatabase;
    private Cyrotor.Utilities.Maps.GridMap<byte> attractivenessMap;
    private Cyrotor.Utilities.Maps.GridMap<byte> orbMap;
    /// <summary>
    /// Chosen spawn tiles in selection order; orbSpawnsReadonly is a read-only view over this same
    /// list, so later additions show through it.
    /// </summary>
    private List<WorldPosition> orbSpawns;
    private System.Collections.ObjectModel.ReadOnlyCollection<WorldPosition> orbSpawnsReadonly;

    /// <summary>
    /// Registry keys for tunables; PreselectOrbSpawns and DistributeOrbs fall back to 0.2, 0.05 and
    /// 0.3 when a key is absent.
    /// </summary>
    private Cyrotor.StaticString worldContinentalOrbSpawnTilePercentage = (Cyrotor.StaticString)"Gameplay/Ancillaries/Orb/WorldContinentalOrbSpawnTilePercentage";

    private Cyrotor.StaticString worldOceanicOrbSpawnTilePercentage = (Cyrotor.StaticString)"Gameplay/Ancillaries/Orb/WorldOceanicOrbSpawnTilePercentage";

    private Cyrotor.StaticString orbsPerTile = (Cyrotor.StaticString)"Gameplay/Ancillaries/Orb/OrbsPerTile";

    public OrbManager()
    {
    }

    public event EventHandler<OrbChangeEventArgs> OrbChange;

    public event EventHandler<OrbsCollectedEventArgs> OrbsCollected;

    private System.Xml.Serialization.XmlSerializer XmlSerializer
    {
        get;
        set;
    }

    /// <summary>
    /// Appends the saved spawns to orbSpawns, so it relies on BindServices having created that list
    /// and on Game.World being available.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        this.TurnWhenLastBegun = reader.ReadElementString<int>("TurnWhenLastBegun");
        this.OverallAttractiveness = reader.ReadElementString<int>("OverallAttractiveness");
        // The saved count drives both how many OrbSpawn elements are read and whether an orb map
        // is created here.
        int count = reader.GetAttribute<int>("Count");
        int[] orbsQuantity = new int[count];
        if (count > 0)
        {
            byte[,] emptyData = new byte[this.Game.World.WorldParameters.Rows, this.Game.World.WorldParameters.Columns];
            for (int i = 0; i < this.Game.World.WorldParameters.Rows; i++)
            {
                for (int j = 0; j < this.Game.World.WorldParameters.Columns; j++)
                {
                    emptyData[i, j] = 0;
                }
            }
            // A zeroed orb map is registered only when spawns were saved; otherwise LoadGame
            // creates it later.
            orbMap = new Cyrotor.Utilities.Maps.GridMap<byte>(WorldAtlas.Maps.Orbs, this.Game.World.WorldParameters.Columns, this.Game.World.WorldParameters.Rows, emptyData);
            this.Game.World.Atlas.RegisterMapInstance<Cyrotor.Utilities.Maps.GridMap<byte>>(orbMap);
        }
        reader.ReadStartElement("OrbSpawns");
        for (int k = 0; k < count; k++)
        {
            short row = reader.GetAttribute<short>("Row");
            short column = reader.GetAttribute<short>("Column");
            orbSpawns.Add(new WorldPosition(row, column));
            orbsQuantity[k] = reader.ReadElementString<byte>("OrbSpawn");
        }
        reader.ReadEndElement("OrbSpawns");
        // Saved quantities are added onto the freshly zeroed map as deltas, which also raises
        // OrbChange for listeners.
        ApplyOrbsChange(orbSpawns.ToArray(), orbsQuantity);
    }

    /// <summary>
    /// Each spawn is written as an OrbSpawn element with Row and Column attributes and its current
    /// orb count as text.
    /// </summary>
    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("AssemblyQualifiedName", base.GetType().AssemblyQualifiedName);
        writer.WriteElementString<int>("TurnWhenLastBegun", this.TurnWhenLastBegun);
        writer.WriteElementString<int>("OverallAttractiveness", this.OverallAttractiveness);
        writer.WriteStartElement("OrbSpawns");
        writer.WriteAttributeString<int>("Count", this.orbSpawns.Count);
        foreach (WorldPosition worldPosition in this.orbSpawns)
        {
            writer.WriteStartElement("OrbSpawn");
            writer.WriteAttributeString<short>("Row", worldPosition.Row);
            writer.WriteAttributeString<short>("Column", worldPosition.Column);
            writer.WriteString<int>(this.orbMap.GetValue(worldPosition.Row, worldPosition.Column));
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<WorldPosition> OrbSpawns
    {
        get
        {
            return this.orbSpawnsReadonly;
        }
    }

    private int TurnWhenLastBegun
    {
        get;
        set;
    }

    private int OverallAttractiveness
    {
        get;
        set;
    }

    /// <summary>
    /// Resolved on every access by looking up a fixed controller id; orders from this manager are
    /// posted through it.
    /// </summary>
    private PlayerController PlayerController
    {
        get
        {
            IPlayerControllerRepositoryService service = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
            IPlayerControllerRepositoryControl playerControllerRepositoryControl = service as IPlayerControllerRepositoryControl;
            if (playerControllerRepositoryControl == null)
            {
                Diagnostics.LogError("Fail getting PlayerController !");
            }
            PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById((Cyrotor.StaticString)"server");
            return playerControllerById;
        }
    }

    /// <summary>
    /// The spawn list and its read-only view are created before IOrbService is registered, so
    /// consumers never see a null OrbSpawns.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        this.eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
        if (this.eventService == null)
        {
            Diagnostics.LogError("Wasn't able to find the event service.");
        }
        this.attractivenessDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<AttractivenessRule>(false);
        Diagnostics.Assert(this.attractivenessDatabase != null);
        this.orbSpawns = new List<WorldPosition>();
        this.orbSpawnsReadonly = this.orbSpawns.AsReadOnly();
        serviceContainer.AddService<IOrbService>(this);
        yield return base.BindService<IWorldPositionningService>(serviceContainer, delegate(IWorldPositionningService service)
        {
            this.worldPositionService = service;
        });
        if (this.worldPositionService == null)
        {
            Diagnostics.LogError("Wasn't able to find the world positionning service.");
        }
    }

    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
    }

    /// <summary>
    /// Attractiveness is recomputed on every load, since spawn selection and distribution both
    /// weight by it.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        this.ComputeAttractiveness();
        // Only reached as null when ReadXml did not load any spawns, so a new game gets an empty
        // orb map here.
        if (this.orbMap == null)
        {
            byte[,] emptyData = new byte[this.Game.World.WorldParameters.Rows, this.Game.World.WorldParameters.Columns];
            for (int i = 0; i < this.Game.World.WorldParameters.Rows; i++)
            {
                for (int j = 0; j < this.Game.World.WorldParameters.Columns; j++)
                {
                    emptyData[i, j] = 0;
                }
            }
            this.orbMap = new Cyrotor.Utilities.Maps.GridMap<byte>(WorldAtlas.Maps.Orbs, this.Game.World.WorldParameters.Columns, this.Game.World.WorldParameters.Rows, emptyData);
            this.Game.World.Atlas.RegisterMapInstance<Cyrotor.Utilities.Maps.GridMap<byte>>(this.orbMap);
        }
    }

    /// <summary>
    /// While no spawns exist, an OrderSetOrbSpawn is posted on each turn begin, seeded with the
    /// current millisecond (0 to 999).
    /// </summary>
    public void OnBeginTurn()
    {
        if (this.orbSpawns == null || this.orbSpawns.Count <= 0)
        {
            OrderSetOrbSpawn order = new OrderSetOrbSpawn(DateTime.Now.Millisecond);
            this.PlayerController.PostOrder(order);
        }
        // TurnWhenLastBegun only moves forward, so a repeated call for the same or an earlier turn
        // leaves it unchanged.
        if (this.Game.Turn <= this.TurnWhenLastBegun)
        {
            return;
        }
        this.TurnWhenLastBegun = this.Game.Turn;
    }

    /// <summary>
    /// Seeds UnityEngine.Random, so the same seed over the same world and attractiveness map
    /// selects the same tiles. OverallAttractiveness is added to, not reset.
    /// </summary>
    public void PreselectOrbSpawns(int seed)
    {
        float continentalPercentage = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(this.worldContinentalOrbSpawnTilePercentage, 0.2f);
        float oceanicPercentage = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(this.worldOceanicOrbSpawnTilePercentage, 0.05f);
        int spawnCount = 0;
        int pick = 0;
        int regionAttractiveness = 0;
        UnityEngine.Random.seed = seed;
        for (int i = 0; i < this.Game.World.Regions.Length; i++)
        {
            if (!this.Game.World.Regions[i].IsOcean)
            {
                // The count is truncated: a 50-tile land region at 0.2 gets 10 picks, a 30-tile
                // ocean region at 0.05 gets 1.
                spawnCount = (int)(this.Game.World.Regions[i].WorldPositions.Length * continentalPercentage);
            }
            else
            {
                spawnCount = (int)(this.Game.World.Regions[i].WorldPositions.Length * oceanicPercentage);
            }
            regionAttractiveness = this.GetRegionAttractiveness(this.Game.World.Regions[i]);
            for (int j = 0; j < spawnCount; j++)
            {
                // Weighted pick: subtract each tile's attractiveness from a random value below the
                // region total until it goes negative. With weights [3,0,5], values 0 to 2 pick
                // the first tile, 3 to 7 the third.
                pick = UnityEngine.Random.Range(0, regionAttractiveness);
                for (int k = 0; k < this.Game.World.Regions[i].WorldPositions.Length; k++)
                {
                    pick -= this.attractivenessMap.GetValue(this.Game.World.Regions[i].WorldPositions[k]);
                    // When the picked tile is already a spawn, pick stays negative and the next
                    // not-yet-chosen tile in order is taken whatever its weight; if none remains,
                    // this pick adds nothing.
                    if (pick < 0 && !this.orbSpawns.Contains(this.Game.World.Regions[i].WorldPositions[k]))
                    {
                        this.orbSpawns.Add(this.Game.World.Regions[i].WorldPositions[k]);
                        this.OverallAttractiveness += this.attractivenessMap.GetValue(this.Game.World.Regions[i].WorldPositions[k]);
                        break;
                    }
                }
            }
        }
        // Held at a minimum of 1 so DistributeOrbs always divides by a positive value.
        if (this.OverallAttractiveness < 1)
        {
            this.OverallAttractiveness = 1;
        }
    }

    /// <summary>
    /// Splits a world-wide orb budget between regions in proportion to their spawns'
    /// attractiveness, then places each region's orbs on its spawns by the same weighted pick,
    /// merging repeats into one entry per tile.
    /// </summary>
    public void DistributeOrbs()
    {
        List<WorldPosition> positions = new List<WorldPosition>();
        List<int> quantities = new List<int>();
        float orbsPerTileValue = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(this.orbsPerTile, 0.3f);
        // The budget is the tile count times the per-tile rate, truncated: a 40 by 60 world at 0.3
        // gets 720 orbs.
        int totalOrbs = (int)(this.Game.World.WorldParameters.Rows * this.Game.World.WorldParameters.Columns * orbsPerTileValue);
        int pick = 0;
        int regionAttractiveness = 0;
        int regionOrbs = 0;
        for (int i = 0; i < this.Game.World.Regions.Length; i++)
        {
            List<WorldPosition> regionSpawns = this.GetRegionSpawns(this.Game.World.Regions[i]);
            regionAttractiveness = this.GetRegionAttractiveness(regionSpawns);
            if (this.OverallAttractiveness > 0)
            {
                // Integer division rounds down: with a budget of 720, a region weight of 12 and an
                // overall weight of 50, the region gets 172 orbs.
                regionOrbs = totalOrbs * regionAttractiveness / this.OverallAttractiveness;
            }
            else
            {
                Diagnostics.LogWarning("overall attractiveness is equal to zero 0, it should not be.");
            }
            for (int j = 0; j < regionOrbs; j++)
            {
                // Uses whatever state UnityEngine.Random is in; this method does not reseed it.
                pick = UnityEngine.Random.Range(0, regionAttractiveness);
                for (int k = 0; k < regionSpawns.Count; k++)
                {
                    pick -= this.attractivenessMap.GetValue(regionSpawns[k]);
                    if (pick < 0)
                    {
                        // positions and quantities are parallel lists, so a tile picked again
                        // bumps its existing count instead of adding a second entry.
                        int index = positions.IndexOf(regionSpawns[k]);
                        if (index > -1)
                        {
                            quantities[index]++;
                        }
                        else
                        {
                            positions.Add(regionSpawns[k]);
                            quantities.Add(1);
                        }
                        break;
                    }
                }
            }
        }
        // The tallies go out as an order rather than being applied directly.
        OrderOrbsChange order = new OrderOrbsChange(positions.ToArray(), quantities.ToArray(), false);
        this.PlayerController.PostOrder(order);
    }

    /// <summary>
    /// Quantities are deltas added to the current tile counts; orbsQuantity must be at least as
    /// long as worldPositions.
    /// </summary>
    public void ApplyOrbsChange(WorldPosition[] worldPositions, int[] orbsQuantity)
    {
        for (int i = 0; i < worldPositions.Length; i++)
        {
            int quantity = this.orbMap.GetValue(worldPositions[i]);
            quantity += orbsQuantity[i];
            // Totals above 255 are held at 255, the most a byte cell can store.
            if (quantity >= 255)
            {
                quantity = 255;
            }
            this.orbMap.SetValue(worldPositions[i].Row, worldPositions[i].Column, (byte)quantity);
        }
        // Listeners receive the deltas that were requested, not the resulting tile totals.
        if (this.OrbChange != null)
        {
            this.OrbChange(this, new OrbChangeEventArgs(worldPositions, orbsQuantity));
        }
    }

    /// <summary>
    /// Takes every orb on the tile: each unit gains its per-collect experience, major empires are
    /// paid, then the tile is zeroed and both the local event and the event service are notified.
    /// </summary>
    public void CollectOrbsAtPosition(WorldPosition worldPosition, Army army, Empire empire)
    {
        int orbs = this.orbMap.GetValue(worldPosition);
        if (orbs <= 0)
        {
            return;
        }
        float collectCapacity = army.GetPropertyValue((Cyrotor.StaticString)"OrbCollectCapacity");
        foreach (Unit unit in army.Units)
        {
            unit.GainXp(unit.SimulationObject.GetPropertyValue((Cyrotor.StaticString)"ExperienceOnOrbCollect"), false, true);
        }
        // Only major empires receive resources; for any other empire the orbs are still removed
        // from the tile.
        if (empire is MajorEmpire)
        {
            DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            if (departmentOfScience != null && departmentOfScience.GetTechnologyState("TechnologyDefinitionWinterShifters9") == DepartmentOfScience.ConstructibleElement.State.Researched)
            {
                // Empire points are paid once per collection, independent of how many orbs the
                // tile held.
                float cityPoints = empire.GetPropertyValue((Cyrotor.StaticString)"CityPointPerOrbCluster");
                if (departmentOfTheTreasury != null && !departmentOfTheTreasury.TryTransferResources((SimulationObject)empire, DepartmentOfTheTreasury.Resources.EmpirePoint, cityPoints))
                {
                    Diagnostics.LogError("Transfer of resource empire point has failed.");
                }
            }
            // The orb payout is the tile count times the army's collect capacity, for example 4
            // orbs at 1.5 gives 6.
            if (departmentOfTheTreasury != null && !departmentOfTheTreasury.TryTransferResources((SimulationObject)empire, DepartmentOfTheTreasury.Resources.Orb, orbs * collectCapacity))
            {
                Diagnostics.LogError("Transfer of resource orbs has failed.");
            }
        }
        this.orbMap.SetValue(worldPosition.Row, worldPosition.Column, 0);
        if (this.OrbsCollected != null)
        {
            this.OrbsCollected(this, new OrbsCollectedEventArgs(worldPosition, orbs, army.GUID));
        }
        IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        service.Notify(new EventOrbsCollected(empire, worldPosition, orbs, army.GUID));
    }

    public int GetOrbValueAtPosition(WorldPosition worldPosition)
    {
        return this.orbMap.GetValue(worldPosition);
    }

    /// <summary>
    /// Removes the first matching spawn only; any orbs still on that tile are cleared by posting a
    /// negative delta equal to the current count.
    /// </summary>
    public void RemoveSpawnTileAtWorldPosition(WorldPosition worldPosition)
    {
        if (this.PlayerController == null)
        {
            return;
        }
        for (int i = 0; i < this.orbSpawns.Count; i++)
        {
            if (this.orbSpawns[i] == worldPosition)
            {
                this.orbSpawns.RemoveAt(i);
                int orbs = this.orbMap.GetValue(worldPosition);
                if (orbs <= 0)
                {
                    return;
                }
                // A delta of minus the current count brings the tile to exactly zero once
                // ApplyOrbsChange runs.
                OrderOrbsChange order = new OrderOrbsChange(new WorldPosition[]
                {
                    worldPosition
                }, new int[]
                {
                    -orbs
                }, true);
                this.PlayerController.PostOrder(order);
                return;
            }
        }
    }

    /// <summary>
    /// Has each major empire's defense department re-check armies standing on orb tiles, for
    /// example so they can pick up newly placed orbs.
    /// </summary>
    public void CheckArmiesOverOrbsAfterDistribution()
    {
        for (int i = 0; i < this.Game.Empires.Length; i++)
        {
            if (this.Game.Empires[i] is MajorEmpire)
            {
                DepartmentOfDefense departmentOfDefense = this.Game.Empires[i].GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null)
                {
                    departmentOfDefense.CheckArmiesOnOrb();
                }
            }
        }
    }

    /// <summary>
    /// Sum of attractiveness over every tile of the region, used as the random range when choosing
    /// spawns.
    /// </summary>
    private int GetRegionAttractiveness(Region region)
    {
        int attractiveness = 0;
        for (int i = 0; i < region.WorldPositions.Length; i++)
        {
            attractiveness += this.attractivenessMap.GetValue(region.WorldPositions[i]);
        }
        return attractiveness;
    }

    /// <summary>
    /// Sum over only the region's spawn tiles, used both as a region's share weight and as its
    /// random range in DistributeOrbs.
    /// </summary>
    private int GetRegionAttractiveness(List<WorldPosition> regionSpawns)
    {
        int attractiveness = 0;
        for (int i = 0; i < regionSpawns.Count; i++)
        {
            attractiveness += this.attractivenessMap.GetValue(regionSpawns[i]);
        }
        return attractiveness;
    }

    /// <summary>
    /// Keeps spawns that lie in the region, preserving their selection order.
    /// </summary>
    private List<WorldPosition> GetRegionSpawns(Region region)
    {
        List<WorldPosition> spawns = new List<WorldPosition>();
        for (int i = 0; i < this.orbSpawns.Count; i++)
        {
            if (!region.WorldPositions.Contains(this.orbSpawns[i]))
            {
                continue;
            }
            spawns.Add(this.orbSpawns[i]);
        }
        return spawns;
    }

    /// <summary>
    /// Per tile: the terrain rule's value is the base, an anomaly rule multiplies it, ridges force
    /// zero, and otherwise a point-of-interest rule multiplies it. Example: terrain 2, anomaly 3
    /// and point of interest 2 give 12.
    /// </summary>
    private void ComputeAttractiveness()
    {
        Cyrotor.Utilities.Maps.GridMap<byte> anomalyMap = this.Game.World.Atlas.GetMap(WorldAtlas.Maps.Anomalies) as Cyrotor.Utilities.Maps.GridMap<byte>;
        Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition> anomalyTable = this.Game.World.Atlas.GetMap(WorldAtlas.Tables.Anomalies) as Cyrotor.Utilities.Maps.Map<AnomalyTypeDefinition>;
        Cyrotor.Utilities.Maps.GridMap<bool> ridgeMap = this.Game.World.Atlas.GetMap(WorldAtlas.Maps.Ridges) as Cyrotor.Utilities.Maps.GridMap<bool>;
        GridMap<PointOfInterest> pointOfInterestMap = this.Game.World.Atlas.GetMap(WorldAtlas.Maps.PointOfInterest) as Cyrotor.Utilities.Maps.GridMap<PointOfInterest>;
        byte[,] attractivenessData = new byte[this.Game.World.WorldParameters.Rows, this.Game.World.WorldParameters.Columns];
        for (int i = 0; i < this.Game.World.WorldParameters.Rows; i++)
        {
            for (int j = 0; j < this.Game.World.WorldParameters.Columns; j++)
            {
                WorldPosition worldPosition = new WorldPosition(i, j);
                byte terrainType = this.worldPositionService.GetTerrainType(worldPosition);
                Cyrotor.StaticString terrainTypeMappingName = this.worldPositionService.GetTerrainTypeMappingName(terrainType);
                AttractivenessRule attractivenessRule;
                if (this.attractivenessDatabase.TryGetValue(terrainTypeMappingName, out attractivenessRule))
                {
                    // A terrain with no rule leaves the base at 0, so every later multiplier keeps
                    // the tile at 0.
                    attractivenessData[i, j] = (byte)attractivenessRule.Value;
                    if (attractivenessRule.Value == 0)
                    {
                        continue;
                    }
                }
                Cyrotor.StaticString anomalyName = (Cyrotor.StaticString)string.Empty;
                // Anomaly and point-of-interest rules are looked up in the same attractiveness
                // database by their names.
                if (anomalyTable.Data.TryGetValue(anomalyMap.GetValue(worldPosition), ref anomalyName) && this.attractivenessDatabase.TryGetValue(anomalyName, out attractivenessRule))
                {
                    attractivenessData[i, j] = (byte)(attractivenessData[i, j] * (byte)attractivenessRule.Value);
                    if (attractivenessRule.Value == 0)
                    {
                        continue;
                    }
                }
                // The ridge map may be absent, in which case ridges impose no zeroing.
                if (ridgeMap != null && ridgeMap.GetValue(worldPosition))
                {
                    attractivenessData[i, j] = 0;
                }
                else
                {
                    PointOfInterest pointOfInterest = pointOfInterestMap.GetValue(worldPosition);
                    if (pointOfInterest != null && this.attractivenessDatabase.TryGetValue(pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName, out attractivenessRule))
                    {
                        attractivenessData[i, j] = (byte)(attractivenessData[i, j] * (byte)attractivenessRule.Value);
                    }
                }
            }
        }
        // A map already registered in the atlas takes precedence; the data computed above is
        // registered only when none exists.
        this.attractivenessMap = (this.Game.World.Atlas.GetMap(WorldAtlas.Maps.Attractiveness) as Cyrotor.Utilities.Maps.GridMap<byte>);
        if (this.attractivenessMap == null)
        {
            this.attractivenessMap = new Cyrotor.Utilities.Maps.GridMap<byte>(WorldAtlas.Maps.Attractiveness, this.Game.World.WorldParameters.Columns, this.Game.World.WorldParameters.Rows, attractivenessData);
            this.Game.World.Atlas.RegisterMapInstance<Cyrotor.Utilities.Maps.GridMap<byte>>(this.attractivenessMap);
        }
    }
}
