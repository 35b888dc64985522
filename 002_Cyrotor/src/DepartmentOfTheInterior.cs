/*
 * Builds district simulation objects from the world map by reading the terrain, biome, anomaly and
 * river types at a position and adding the matching simulation descriptors. It also answers
 * per-empire capability checks, mostly by testing faction-trait tags on the empire's simulation
 * object. The position-based Apply overloads look up type names through the static world
 * positioning service and pass them to the name-based overload, which adds the class descriptor
 * and each per-type mapping. They then add point-of-interest and world-effect descriptors. Every
 * static Apply method dereferences static database and service properties without null checks, so
 * those must be assigned first. Instance fields hold the empire's cities, occupied fortresses and
 * ocean regions, assimilated factions and queued district orders.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

// Each attribute pairs an order type with a processor name; the class carries 25 such pairs, one
// per order it handles.
[OrderProcessor(typeof (OrderUpdateCadastralMap), "UpdateCadastralMap")]
[OrderProcessor(typeof (OrderDestroyCity), "DestroyCity")]
[OrderProcessor(typeof (OrderDestroyCityImprovement), "DestroyCityImprovement")]
[OrderProcessor(typeof (OrderCreateDistrictImprovement), "CreateDistrictImprovement")]
[OrderProcessor(typeof (OrderToggleRoundUp), "ToggleRoundUp")]
[OrderProcessor(typeof (OrderCreateCity), "CreateCity")]
[OrderProcessor(typeof (OrderCreateCamp), "CreateCamp")]
[OrderProcessor(typeof (OrderConvertVillage), "ConvertVillage")]
[OrderProcessor(typeof (OrderColonize), "Colonize")]
[OrderProcessor(typeof (OrderChangeRegionUserDefinedName), "ChangeRegionUserDefinedName")]
[OrderProcessor(typeof (OrderDestroyPointOfInterestImprovement), "DestroyPointOfInterestImprovement")]
[OrderProcessor(typeof (OrderChangeEntityUserDefinedName), "ChangeEntityUserDefinedName")]
[OrderProcessor(typeof (OrderChangeDryDockWorldPosition), "ChangeDryDockWorldPosition")]
[OrderProcessor(typeof (OrderBuyOutPopulation), "BuyOutPopulation")]
[OrderProcessor(typeof (OrderBribeVillage), "BribeVillage")]
[OrderProcessor(typeof (OrderAssimilateFaction), "AssimilateFaction")]
[OrderProcessor(typeof (OrderAssignPopulation), "AssignPopulation")]
[OrderProcessor(typeof (OrderDestroyCamp), "DestroyCamp")]
[OrderProcessor(typeof (OrderSwapFortressOccupant), "SwapFortressOccupant")]
[OrderProcessor(typeof (OrderMovePopulation), "MovePopulation")]
[OrderProcessor(typeof (OrderResettle), "Resettle")]
[OrderProcessor(typeof (OrderSwapCityOwner), "SwapCityOwner")]
[OrderProcessor(typeof (OrderSacrificePopulation), "SacrificePopulation")]
[OrderProcessor(typeof (OrderSpawnConvertedVillageUnit), "SpawnConvertedVillageUnit")]
[OrderProcessor(typeof (OrderDissentVillage), "DissentVillage")]
public partial class DepartmentOfTheInterior : Agency, IXmlSerializable
{
  // Upper bound on assimilated empires kept as a private constant, so any change here alters every
  // check that reads it.
  private const int MaximumNumberOfAssimilatedEmpires = 3;
  private const int MaximumNumberOfNeighbourTiles = 6;
  public static readonly StaticString OccupiedCitadel = (StaticString) "OccupiedCitadel";
  public static readonly StaticString FortressBonusesOnRegionControlled = (StaticString) "FortressBonusesOnRegionControlled";
  // Besieging seafaring armies kept in string form, alongside the IXmlSerializable implementation.
  private string serializableBesiegingSeafaringArmies;
  public static readonly StaticString TagConvertedVillageUnit = new StaticString("ConvertedVillageUnit");
  private static readonly StaticString DefaultConvertedUnitDescriptorName = new StaticString("DefaultConvertedVillageUnit");
  // Backing list for the assimilated factions; readOnlyAssimilatedFactions is a read-only wrapper
  // type meant to expose it without allowing outside edits.
  private List<Faction> assimilatedFactions = new List<Faction>();
  private ReadOnlyCollection<Faction> readOnlyAssimilatedFactions;
  // Minor factions are tracked by StaticString name rather than by Faction reference, as is the
  // assimilation notification list below.
  private List<StaticString> encounteredMinorFaction = new List<StaticString>();
  private List<StaticString> alreadyNotifyForAssimilation = new List<StaticString>();
  private List<Fortress> occupiedFortresses = new List<Fortress>();
  private List<Region> occupiedOceanRegions = new List<Region>();
  private ReadOnlyCollection<Fortress> readOnlyOccupiedFortresses;
  private ReadOnlyCollection<Region> readOnlyOccupiedRegions;
  private List<City> cities = new List<City>();
  // Queued district-improvement and constructible-district orders, held as order objects in lists
  // so several can wait at once.
  private List<OrderCreateDistrictImprovement> pendingExtensions = new List<OrderCreateDistrictImprovement>();
  private List<OrderCreateConstructibleDistrict> pendingDistrictConstructions = new List<OrderCreateConstructibleDistrict>();
  public static StaticString ArmyStatusBesiegerDescriptorName = (StaticString) "ArmyStatusBesieger";
  public static StaticString ArmyStatusDefenderDescriptorName = (StaticString) "ArmyStatusCityDefender";
  public static StaticString CityStatusSiegeDescriptorName = (StaticString) "CityStatusSiege";
  public static StaticString ArmyStatusSeafaringBesiegerDescriptorName = (StaticString) "ArmyStatusSeafaringBesieger";
  public static StaticString CityStatusNavalSiegeDescriptorName = (StaticString) "CityStatusNavalSiege";
  // Public, non-readonly static, so any code can change this neighbour threshold for every
  // instance at once.
  public static int MinimumNumberOfExtensionNeighbourForLevelUp = 4;
  public static AnimationCurve MilitiaRecoverByOwnershipCurve;
  public static AnimationCurve FortificationRecoverByOwnershipCurve;
  // Formula tokens and interpreter contexts are static, so one set is shared by every
  // DepartmentOfTheInterior instance rather than built per empire.
  private static object[] growthFormulaTokens;
  private static object[] assimilationFormulaTokens;
  private static InterpreterContext growthInterpreterContext;
  private static InterpreterContext assimilationInterpreterContext;
  // References to the empire's other departments and to game services, held per instance.
  private DepartmentOfTheTreasury departmentOfTheTreasury;
  private DepartmentOfIndustry departmentOfIndustry;
  private DepartmentOfIntelligence departmentOfIntelligence;
  private DepartmentOfScience departmentOfScience;
  private DepartmentOfForeignAffairs departmentOfForeignAffairs;
  private IEndTurnService endTurnService;
  private IPlayerControllerRepositoryService playerControllerRepositoryService;
  private ISeasonService seasonService;
  // The main city starts unset; mainCityGUID carries its identifier alongside the object
  // reference.
  private City mainCity;
  private GameEntityGUID mainCityGUID;
  private ReadOnlyCollection<City> readOnlyCities;
  private SimulationObject assimilatedFactionSimulationObject;
  // Wrapper object for the uniques, paired with the ReadOnlyUniques name declared below.
  private SimulationObjectWrapper uniques;
  // Layer name and type are both "Simulation"; the per-type Apply methods only apply a mapping
  // layer when both its Name and its Type equal these values.
  internal static readonly StaticString SimulationLayerName = (StaticString) "Simulation";
  internal static readonly StaticString SimulationLayerType = (StaticString) "Simulation";
  internal static readonly StaticString PointOfInterestOnDistrict = (StaticString) "PointOfInterestOnDistrict";
  internal static readonly StaticString ReadOnlyUniques = (StaticString) "Uniques";
  internal static readonly StaticString CityStatusRoundUpDescriptorName = (StaticString) "CityStatusRoundUp";
  // Relative simulation path string pointing one level up to "ClassEmpire", parsed once and shared
  // statically.
  private static SimulationPath empireSimulationPath = new SimulationPath("../ClassEmpire");
  private List<SpecializedPopulation> specializedPopulations = new List<SpecializedPopulation>();
  // Keeps an integer count per FactionTrait, so the same trait can be counted more than once.
  private Dictionary<FactionTrait, int> factionTraitReferenceCount = new Dictionary<FactionTrait, int>();

  // Collection-change events for assimilated factions, occupied fortresses and cities, plus one
  // for population repartition changes.
  public event CollectionChangeEventHandler AssimilatedFactionsCollectionChanged;
  public event CollectionChangeEventHandler OccupiedFortressesCollectionChanged;
  public event CollectionChangeEventHandler CitiesCollectionChanged;
  public event EventHandler<PopulationRepartitionEventArgs> PopulationRepartitionChanged;

  // Starts with no main city: the reference is null and the GUID is GameEntityGUID.Zero, and the
  // terraform FIDSI display flag is off.
  public DepartmentOfTheInterior(Empire empire)
    : base(empire)
  {
    this.mainCity = null;
    this.mainCityGUID = GameEntityGUID.Zero;
    this.ShowTerraformFIDSI = false;
  }

  // Static service and database handles shared by all static Apply methods; they are read with no
  // null check, so they must be assigned before any of those methods runs.
  private static IDatabase<SimulationDescriptor> SimulationDescriptorDatabaseStatic { get; set; }

  private static IDatabase<TerrainTypeMapping> TerrainTypeMappingDatabaseStatic { get; set; }

  private static IDatabase<AnomalyTypeMapping> AnomalyTypeMappingDatabaseStatic { get; set; }

  private static IDatabase<BiomeTypeMapping> BiomeTypeMappingDatabaseStatic { get; set; }

  private static IDatabase<RiverTypeMapping> RiverTypeMappingDatabaseStatic { get; set; }

  private static IWorldPositionningService WorldPositionningServiceStatic { get; set; }

  private static IWorldEffectService WorldEffectServiceStatic { get; set; }

  private static IGameEntityRepositoryService GameEntityRepositoryServiceStatic { get; set; }

  private static IPathfindingService PathfindingServiceStatic { get; set; }

  private static Game Game { get; set; }

  // Adds the simulation descriptors of an anomaly mapping to a district object; an empty name or a
  // name missing from the database returns silently, unlike terrain and biome, which treat an
  // empty name differently.
  public static void ApplyAnomalyDescriptor(SimulationObject districtProxy, StaticString anomalyTypeName)
  {
    if (StaticString.IsNullOrEmpty(anomalyTypeName))
      return;
    AnomalyTypeMapping anomalyTypeMapping;
    if (!DepartmentOfTheInterior.AnomalyTypeMappingDatabaseStatic.TryGetValue(anomalyTypeName, out anomalyTypeMapping))
      return;
    // A mapping found with a null Layers array only logs a warning and adds nothing.
    if (anomalyTypeMapping.Layers == null)
    {
      Diagnostics.LogWarning("The anomaly type mapping '{0}' has no layer.", new object[1]
      {
        anomalyTypeName
      });
    }
    else
    {
      for (int index = 0; index < anomalyTypeMapping.Layers.Length; ++index)
      {
        // Double negation: a layer passes only when its Name equals SimulationLayerName and its
        // Type equals SimulationLayerType, so every other layer in the mapping is skipped.
        if (!(anomalyTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName) && !(anomalyTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType))
          DepartmentOfTheInterior.ApplySimulationLayerDescriptors(districtProxy, anomalyTypeMapping.Layers[index]);
      }
    }
  }

  // Same layer filtering as the anomaly method, but an empty biome name throws ArgumentException
  // instead of returning, so callers must always supply a biome name.
  public static void ApplyBiomeTypeDescriptor(SimulationObject districtProxy, StaticString biomeTypeName)
  {
    if (StaticString.IsNullOrEmpty(biomeTypeName))
      throw new ArgumentException("biomeTypeName");
    BiomeTypeMapping biomeTypeMapping;
    // An unknown but non-empty biome name just returns without adding anything.
    if (!DepartmentOfTheInterior.BiomeTypeMappingDatabaseStatic.TryGetValue(biomeTypeName, out biomeTypeMapping))
      return;
    if (biomeTypeMapping.Layers == null)
    {
      Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", new object[1]
      {
        biomeTypeName
      });
    }
    else
    {
      for (int index = 0; index < biomeTypeMapping.Layers.Length; ++index)
      {
        if (!(biomeTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName) && !(biomeTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType))
          DepartmentOfTheInterior.ApplySimulationLayerDescriptors(districtProxy, biomeTypeMapping.Layers[index]);
      }
    }
  }

  // Overload for a District with already resolved type names: adds ClassDistrict, then terrain,
  // biome, anomaly, district type and river, then point-of-interest and world-effect descriptors
  // using the district's own position and Type.
  public static void ApplyDistrictDescriptors(Cyrotor.Unity.Game.Empire empire, District district, DistrictType districtType, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName)
  {
    SimulationDescriptor districtSimulationDescriptor = null;
    // A missing ClassDistrict descriptor is logged as an error, but the remaining descriptors are
    // still applied.
    if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue((StaticString) "ClassDistrict", out districtSimulationDescriptor))
      district.AddDescriptor(districtSimulationDescriptor, false);
    else
      Diagnostics.LogError("Unable to retrieve the 'ClassDistrict' simulation descriptor from the database.");
    // Terrain and biome names must be non-empty here, since ApplyTerrainTypeDescriptor and
    // ApplyBiomeTypeDescriptor throw on empty names.
    DepartmentOfTheInterior.ApplyTerrainTypeDescriptor((SimulationObject) district, terrainTypeName);
    DepartmentOfTheInterior.ApplyBiomeTypeDescriptor((SimulationObject) district, biomeTypeName);
    DepartmentOfTheInterior.ApplyAnomalyDescriptor((SimulationObject) district, anomalyTypeName);
    DepartmentOfTheInterior.ApplyDistrictType(district, districtType, null);
    DepartmentOfTheInterior.ApplyRiverTypeDescriptor((SimulationObject) district, riverTypeName);
    DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, (SimulationObject) district, district.WorldPosition, district.Type);
    DepartmentOfTheInterior.ApplyWorldEffectTypeDescriptor((SimulationObject) district, district.WorldPosition, false);
  }

  // Resolves all four type names from the district's WorldPosition, then delegates to the
  // SimulationObject overload with needDistrictDescriptor true.
  public static void ApplyDistrictDescriptors(Cyrotor.Unity.Game.Empire empire, District district, DistrictType districtType = DistrictType.Exploitation)
  {
    byte terrainType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetTerrainType(district.WorldPosition);
    StaticString terrainTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
    byte biomeType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetBiomeType(district.WorldPosition);
    StaticString biomeTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetBiomeTypeMappingName(biomeType);
    byte anomalyType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetAnomalyType(district.WorldPosition);
    StaticString anomalyTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetAnomalyTypeMappingName(anomalyType);
    short riverId = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRiverId(district.WorldPosition);
    StaticString riverTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRiverTypeMappingName(riverId);
    DepartmentOfTheInterior.ApplyDistrictDescriptors((SimulationObject) district, districtType, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName, true);
    // Point-of-interest descriptors are applied using district.Type while it still holds its old
    // value, because district.Type is only set to districtType at the end.
    DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, (SimulationObject) district, district.WorldPosition, district.Type);
    // World-effect descriptors are applied with false here, whereas the proxy variant passes true.
    DepartmentOfTheInterior.ApplyWorldEffectTypeDescriptor((SimulationObject) district, district.WorldPosition, false);
    district.Type = districtType;
  }

  // Core name-based step shared by the other overloads: ClassDistrict and the district-type
  // descriptor are added only when needDistrictDescriptor is true, while the terrain, biome,
  // anomaly and river mappings are always applied.
  public static void ApplyDistrictDescriptors(SimulationObject district, DistrictType districtType, StaticString terrainTypeName, StaticString biomeTypeName, StaticString anomalyTypeName, StaticString riverTypeName, bool needDistrictDescriptor = true)
  {
    if (needDistrictDescriptor)
    {
      SimulationDescriptor districtSimulationDescriptor = null;
      if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue((StaticString) "ClassDistrict", out districtSimulationDescriptor))
        district.AddDescriptor(districtSimulationDescriptor);
      else
        Diagnostics.LogError("Unable to retrieve the 'ClassDistrict' simulation descriptor from the database.");
      DepartmentOfTheInterior.ApplyDistrictTypeDescriptor(district, districtType);
    }
    DepartmentOfTheInterior.ApplyTerrainTypeDescriptor(district, terrainTypeName);
    DepartmentOfTheInterior.ApplyBiomeTypeDescriptor(district, biomeTypeName);
    DepartmentOfTheInterior.ApplyAnomalyDescriptor(district, anomalyTypeName);
    DepartmentOfTheInterior.ApplyRiverTypeDescriptor(district, riverTypeName);
  }

  // Builds descriptors on a proxy object for an arbitrary position rather than a placed District,
  // so a caller can evaluate a tile before anything is built there.
  public static void ApplyDistrictProxyDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, WorldPosition worldPosition, DistrictType districtType = DistrictType.Exploitation, bool needDistrictDescriptor = true, bool showTerraformDescriptors = false)
  {
    byte terrainType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetTerrainType(worldPosition);
    StaticString terrainTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
    // With showTerraformDescriptors set, the terrain name is replaced by the terraform mapping's
    // name when the world reports one for this position; if none is found, the current terrain
    // name is kept.
    if (showTerraformDescriptors)
    {
      TerrainTypeMapping terrainTypeMapping;
      DepartmentOfTheInterior.Game.World.TryGetTerraformMapping(worldPosition, out terrainTypeMapping);
      if (terrainTypeMapping != null)
        terrainTypeName = terrainTypeMapping.Name;
    }
    byte biomeType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetBiomeType(worldPosition);
    StaticString biomeTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetBiomeTypeMappingName(biomeType);
    byte anomalyType = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetAnomalyType(worldPosition);
    StaticString anomalyTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetAnomalyTypeMappingName(anomalyType);
    short riverId = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRiverId(worldPosition);
    StaticString riverTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetRiverTypeMappingName(riverId);
    DepartmentOfTheInterior.ApplyDistrictDescriptors(districtProxy, districtType, terrainTypeName, biomeTypeName, anomalyTypeName, riverTypeName, needDistrictDescriptor);
    // Point-of-interest descriptors use the districtType argument here, since a proxy has no
    // District.Type of its own.
    DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(empire, districtProxy, worldPosition, districtType);
    DepartmentOfTheInterior.ApplyWorldEffectTypeDescriptor(districtProxy, worldPosition, true);
  }

  // Same pattern as the anomaly method: an empty or unknown river name returns without change, so
  // tiles without a river are skipped quietly.
  public static void ApplyRiverTypeDescriptor(SimulationObject districtProxy, StaticString riverTypeName)
  {
    if (StaticString.IsNullOrEmpty(riverTypeName))
      return;
    RiverTypeMapping riverTypeMapping;
    if (!DepartmentOfTheInterior.RiverTypeMappingDatabaseStatic.TryGetValue(riverTypeName, out riverTypeMapping))
      return;
    if (riverTypeMapping.Layers == null)
    {
      Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", new object[1]
      {
        riverTypeName
      });
    }
    else
    {
      for (int index = 0; index < riverTypeMapping.Layers.Length; ++index)
      {
        if (!(riverTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName) && !(riverTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType))
          DepartmentOfTheInterior.ApplySimulationLayerDescriptors(districtProxy, riverTypeMapping.Layers[index]);
      }
    }
  }

  // An empty terrain name throws ArgumentException; an unknown name returns; a mapping with null
  // Layers logs a warning; otherwise each layer whose Name and Type match "Simulation" is applied.
  public static void ApplyTerrainTypeDescriptor(SimulationObject districtProxy, StaticString terrainTypeName)
  {
    if (StaticString.IsNullOrEmpty(terrainTypeName))
      throw new ArgumentException("terrainTypeName");
    TerrainTypeMapping terrainTypeMapping;
    if (!DepartmentOfTheInterior.TerrainTypeMappingDatabaseStatic.TryGetValue(terrainTypeName, out terrainTypeMapping))
      return;
    if (terrainTypeMapping.Layers == null)
    {
      Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", new object[1]
      {
        terrainTypeName
      });
    }
    else
    {
      for (int index = 0; index < terrainTypeMapping.Layers.Length; ++index)
      {
        if (!(terrainTypeMapping.Layers[index].Name != DepartmentOfTheInterior.SimulationLayerName) && !(terrainTypeMapping.Layers[index].Type != DepartmentOfTheInterior.SimulationLayerType))
          DepartmentOfTheInterior.ApplySimulationLayerDescriptors(districtProxy, terrainTypeMapping.Layers[index]);
      }
    }
  }

  // A null city yields false; otherwise the result depends only on whether the owning empire's
  // tags contain "FactionTraitBuyOutPopulation".
  public static bool CanBuyoutPopulation(City city)
  {
    if (city == null)
      return false;
    return city.Empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitBuyOutPopulation");
  }

  // Returns whether the city may sacrifice one population and writes the growth cost into cost;
  // each failed check returns false early and leaves cost unchanged.
  public static bool CanSacrificePopulation(City city, ref float cost)
  {
    if (city == null || city.Empire == null || city.IsInEncounter)
      return false;
    // Any positive empire-wide cooldown blocks sacrifice in every city of that empire.
    float sacrificeCooldown = city.Empire.GetPropertyValue(SimulationProperties.PopulationSacrificeCooldown);
    if ((double) sacrificeCooldown > 0.0)
      return false;
    DepartmentOfScience science = city.Empire.GetAgency<DepartmentOfScience>();
    if (science == null)
    {
      Diagnostics.Assert(false, "CanSacrificePopulation: departement of science is null for empire {0}", new object[1]
      {
        city.Empire.Index
      });
      return false;
    }
    if (!science.CanSacrificePopulation())
      return false;
    // A city at population 1 or less cannot sacrifice, so a sacrifice never takes the city below
    // 1.
    float population = city.GetPropertyValue(SimulationProperties.Population);
    if ((double) population <= 1.0)
      return false;
    DepartmentOfTheInterior interior = city.Empire.GetAgency<DepartmentOfTheInterior>();
    float decreaseGrowthPerPopulation;
    float increaseGrowthPerPopulation;
    // Growth limits are taken for the population after the sacrifice, for example population 5 is
    // queried as 4.
    interior.GetGrowthLimits(population - 1f, out decreaseGrowthPerPopulation, out increaseGrowthPerPopulation);
    float growthStock = city.GetPropertyValue(SimulationProperties.CityGrowthStock);
    // Cost is the lower growth limit minus the current stock; for example, a limit of 120 and a
    // stock of 30 give a cost of 90.
    cost = decreaseGrowthPerPopulation - growthStock;
    DepartmentOfTheTreasury treasury = city.Empire.GetAgency<DepartmentOfTheTreasury>();
    // The treasury decides whether the city's CityGrowth resource can cover the cost; cost is
    // passed by ref, so its final value comes from this call.
    return treasury.IsTransferOfResourcePossible((Cyrotor.Unity.Simulation.SimulationObject) city, DepartmentOfTheTreasury.Resources.CityGrowth, ref cost);
  }

  // Convenience overload for callers that only need the yes/no answer; it discards the computed
  // cost.
  public static bool CanSacrificePopulation(City city)
  {
    float cost = 0.0f;
    return DepartmentOfTheInterior.CanSacrificePopulation(city, ref cost);
  }

  // This method and the next two test a single empire tag each; they do not check for a null
  // empire, unlike the methods that log an error below.
  public static bool CanInvokePillarsAndSpells(Empire empire)
  {
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitPillarActivated");
  }

  public static bool CanInvokeTerraformationDevices(Empire empire)
  {
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitFlames1");
  }

  public static bool CanPlaceGolemCamps(Empire empire)
  {
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitFlames10");
  }

  public static bool CanUseAffinityStrategicResource(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitAffinityStrategic");
  }

  // Checks the global SimulationDescriptor database for a descriptor named "Affinity" followed by
  // the resource name; for example, "Iron" is looked up as "AffinityIron".
  public static bool CanUseResourceAsAffinityResource(StaticString resourceName)
  {
    return Databases.GetDatabase<SimulationDescriptor>(false).ContainsKey((StaticString) ("Affinity" + (string) resourceName));
  }

  public static bool CanRecycleCadavers(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitNecrophagesRecycling");
  }

  // Unlike the tag checks, this one asks the science department whether the
  // "TechnologyDefinitionFlames9" technology is in the Researched state.
  public static bool CanGetBoostsFromSiegeDamage(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.GetAgency<DepartmentOfScience>().GetTechnologyState((StaticString) "TechnologyDefinitionFlames9") == DepartmentOfScience.ConstructibleElement.State.Researched;
  }

  public static bool CanPerformLavaformation(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitFlames1");
  }

  public static bool CanImmolateUnits(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitBrokenLordsHeatWave");
  }

  // Only a MajorEmpire can qualify; any other empire type returns false before the science
  // department is consulted.
  public static bool CanExtractDustFromExperience(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    if (!(empire is MajorEmpire))
      return false;
    DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
    if (science == null)
    {
      Diagnostics.LogError("departmentOfScience is null.");
      return false;
    }
    return science.GetTechnologyState((StaticString) "TechnologyDefinitionBrokenLords6") == DepartmentOfScience.ConstructibleElement.State.Researched;
  }

  public static bool CanSeeAllExchangeTransactions(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitRovingClans9");
  }

  public static bool CanCollectTollFeeOnTransactions(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitRovingClans10");
  }

  public static bool CanNeverDeclareWar(Empire empire)
  {
    if (empire == null)
    {
      Diagnostics.LogError("Empire is null.");
      return false;
    }
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitRovingClans8");
  }

  public static bool CanLootVillages(Empire empire)
  {
    return empire.SimulationObject.Tags.Contains((StaticString) "FactionTraitReplicants2");
  }

  // Removes and disposes every simulation child of the converted point of interest, then clears
  // its resources for the converter.
  public static void ClearFIMSEOnConvertedVillage(Empire converter, PointOfInterest convertedPointOfInterest)
  {
    // Iterates from the last child down to index 0, so removing a child never shifts the indices
    // of children still to be visited.
    for (int index = convertedPointOfInterest.SimulationObject.Children.Count - 1; index >= 0; --index)
    {
      SimulationObject child = convertedPointOfInterest.SimulationObject.Children[index];
      convertedPointOfInterest.SimulationObject.RemoveChild(child);
      child.Dispose();
    }
    // Resource clearing comes after the children are gone, as a separate step keyed to the
    // converting empire.
    DepartmentOfTheInterior.ClearResourceOnConvertedVillage(converter, convertedPointOfInterest);
  }
}
