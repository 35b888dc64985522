/*
 * Keeps simulation descriptors on districts, district proxies and points of interest in step with
 * the world, and answers whether an army may convert villages or terraform. Descriptors are
 * fetched by name from static databases. The anomaly, biome, river and terrain mapping databases
 * supply simulation layers, and only layers whose name and type equal the class's
 * SimulationLayerName and SimulationLayerType are used. Village conversion first builds child
 * simulation objects under the village and then counts the region's resource deposits. The Verify
 * methods bring existing city districts back into line with river, level and point-of-interest
 * data, and the round-up methods mark a city through a tag and a progress property.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Localization.Parser;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

#endregion

public partial class DepartmentOfTheInterior : Agency, IXmlSerializable
{
    #region Static Public Method
    /// <summary>
    /// Removes a village or deposit improvement and undoes its effects on the owning city. Points
    /// of interest without an improvement are left untouched. Cities are looked up through the
    /// region at the point's position, so the point's LineOfSightDirty flag is set only when that
    /// region holds a city.
    /// </summary>
    public static void DestroyPointOfInterest(PointOfInterest pointOfInterest)
    {
        if (pointOfInterest.PointOfInterestImprovement == null) return;

        // The improvement is removed before the pillage check, so StopPillage runs on a point that
        // no longer carries its improvement.
        pointOfInterest.RemovePointOfInterestImprovement();
        if (pointOfInterest.ArmyPillaging.IsValid)
            DepartmentOfDefense.StopPillage(pointOfInterest);

        Region wpPosRegion = WorldPositionningServiceStatic.GetRegion(pointOfInterest.WorldPosition);
        if (wpPosRegion != null && wpPosRegion.City != null)
        {
            DepartmentOfTheInterior agencyInterior = wpPosRegion.City.Empire.GetAgency<DepartmentOfTheInterior>();
            // Population is checked again before Refresh because losing the improvement can change
            // what the city supports.
            agencyInterior.VerifyOverallPopulation(wpPosRegion.City);
            wpPosRegion.City.Refresh();
            pointOfInterest.LineOfSightDirty = true;

            District villageDistrict = null;
            // Only the first district standing on the point's tile is handled, because the loop
            // breaks after a match.
            for (int districtIndex = 0; districtIndex < wpPosRegion.City.Districts.Count; districtIndex++)
            {
                if (wpPosRegion.City.Districts[districtIndex].WorldPosition == pointOfInterest.WorldPosition)
                {
                    villageDistrict = wpPosRegion.City.Districts[districtIndex];
                    string visibilityTechnology;
                    // The district keeps its DistrictDescriptor while the owner has researched the
                    // point's VisibilityTechnology. It also keeps it when the point defines no
                    // such technology. It loses it only when that technology is defined and not
                    // yet researched.
                    if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology))
                    {
                        var agencyScience = wpPosRegion.City.Empire.GetAgency<DepartmentOfScience>();
                        if (agencyScience.GetTechnologyState(visibilityTechnology) != DepartmentOfScience.ConstructibleElement.State.Researched)
                        {
                            string descriptorName;
                            if (pointOfInterest.PointOfInterestDefinition.TryGetValue("DistrictDescriptor", out descriptorName))
                            {
                                villageDistrict.RemoveDescriptorByName(descriptorName);
                            }
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds the simulation children that a converted village exploits for the converter. One
    /// child is built for the village tile itself, and one for each neighbouring tile that lies in
    /// the same region. The deposit counts are then refreshed.
    /// </summary>
    public static void GenerateFIMSEForConvertedVillage(Cyrotor.Unity.Game.Empire converter, PointOfInterest convertedPointOfInterest)
    {
        SimulationObject exploitedVillage = new SimulationObject("VillageDistrict");
        // This call passes an extra false argument that the neighbour calls below leave at its
        // default.
        ApplyDistrictProxyDescriptors(converter, exploitedVillage, convertedPointOfInterest.WorldPosition, DistrictType.Exploitation, true, false);
        convertedPointOfInterest.SimulationObject.AddChild(exploitedVillage);


        int regionIndex = convertedPointOfInterest.Region.Index;
        // Orientations 0 to 5 are the six neighbours of a hex tile. Each index is cast to
        // WorldOrientation, both to find the neighbour and to name its child.
        for (int orientationIndex = 0; orientationIndex < 6; orientationIndex++)
        {
            WorldPosition neighbourPosition = WorldPositionningServiceStatic.GetNeighbourTile(convertedPointOfInterest.WorldPosition, (WorldOrientation) orientationIndex);
            // Neighbours in another region are skipped, so a village on a region border gets fewer
            // than six neighbour children.
            if (WorldPositionningServiceStatic.GetRegionIndex(neighbourPosition) != regionIndex)
            {
                continue;
            }

            // The child name is "Village_" followed by the orientation's enum name, so every
            // neighbour child of one village has a distinct name.
            SimulationObject exploitNeighbourhood = new SimulationObject("Village_" + ((WorldOrientation) orientationIndex));
            ApplyDistrictProxyDescriptors(converter, exploitNeighbourhood, neighbourPosition, DistrictType.Exploitation, true);
            convertedPointOfInterest.SimulationObject.AddChild(exploitNeighbourhood);
        }

        GenerateResourceForConvertedVillages(converter, convertedPointOfInterest);
    }

    /// <summary>
    /// Checks in order the faction trait tag, the conversion technology, the encounter state and
    /// the army's units. It returns false at the first check that fails. Errors are logged only
    /// when isOrderCheck is false, so passing the default true gives a silent test.
    /// </summary>
    public static bool IsArmyAbleToConvert(Army army, bool isOrderCheck = true)
    {
        bool isCultistEmpire = army.Empire.SimulationObject.Tags.Contains("FactionTraitCultists14");
        if (!isCultistEmpire)
        {
            if (!isOrderCheck) Diagnostics.LogError("Order preprocessing failed because the empire has not the correct faction trait.");
            return false;
        }
        var agencyScience = army.Empire.GetAgency<DepartmentOfScience>();
        bool isResearchConversionTechnologyResearched = agencyScience.GetTechnologyState("TechnologyDefinitionCultists5") == DepartmentOfScience.ConstructibleElement.State.Researched;
        if (!isResearchConversionTechnologyResearched)
        {
            if (!isOrderCheck) Diagnostics.LogError("Order preprocessing failed because the conversion technology is not researched.");
            return false;
        }
        if (army.IsInEncounter)
        {
            if (!isOrderCheck) Diagnostics.LogError("Order preprocessing failed because the army is only made of minor units (guid: {0:X8}).", army.GUID);
            return false;
        }
        // At least one unit must carry neither the minor-faction tag nor the mercenary tag. An
        // army with no units makes Any return false, so it cannot convert.
        if (!army.Units.Any((Unit unit) => !unit.SimulationObject.Tags.Contains("UnitFactionTypeMinorFaction") && !unit.SimulationObject.Tags.Contains(TradableUnit.ReadOnlyMercenary)))
        {
            if (!isOrderCheck) Diagnostics.LogError("Order preprocessing failed because the army is only made of minor units (guid: {0:X8}).", army.GUID);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Terraforming needs an empire that can invoke terraformation devices and an army that is
    /// neither in an encounter nor pillaging. The checks run in that order and return false
    /// silently.
    /// </summary>
    public static bool IsArmyAbleToTerraform(Army army)
    {
        if (!DepartmentOfTheInterior.CanInvokeTerraformationDevices(army.Empire))
        {
            return false;
        }

        if (army.IsInEncounter)
        {
            return false;
        }

        if (army.IsPillaging)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A point is hidden only when all three conditions hold: it names a VisibilityTechnology, it
    /// has no improvement, and the empire has not researched that technology. Any point with an
    /// improvement, or without that key, is visible. ApplyPointOfInterestDescriptors repeats the
    /// same test.
    /// </summary>
    public static bool IsPointOfInterestVisible(Cyrotor.Unity.Game.Empire empire, PointOfInterest pointOfInterest)
    {
        var agencyScience = empire.GetAgency<DepartmentOfScience>();
        string visibilityTechnology;
        if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology) &&
            pointOfInterest.PointOfInterestImprovement == null &&
            agencyScience.GetTechnologyState(visibilityTechnology) != DepartmentOfScience.ConstructibleElement.State.Researched)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Strips from a proxy the descriptors of one named anomaly type. A null or empty name, or a
    /// name missing from the database, does nothing. A mapping whose layer array is null only logs
    /// a warning.
    /// </summary>
    public static void RemoveAnomalyDescriptor(SimulationObject districtProxy, StaticString anomalyTypeName)
    {
        if (StaticString.IsNullOrEmpty(anomalyTypeName)) return;

        AnomalyTypeMapping anomalyTypeMapping;
        if (AnomalyTypeMappingDatabaseStatic.TryGetValue(anomalyTypeName, out anomalyTypeMapping))
        {
            if (anomalyTypeMapping.Layers == null)
            {
                Diagnostics.LogWarning("The anomaly type mapping '{0}' has no layer.", anomalyTypeName);
                return;
            }

            for (int layerIndex = 0; layerIndex < anomalyTypeMapping.Layers.Length; ++layerIndex)
            {
                // Only layers matching both the class layer name and the class layer type are
                // removed. Other layers of the same mapping stay on the proxy.
                if (anomalyTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (anomalyTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, anomalyTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Unlike RemoveAnomalyDescriptor, this walks every anomaly mapping in the database and removes
    /// each matching layer's descriptors, whatever anomaly the proxy carries. Mappings with null or
    /// empty layers are skipped without a warning.
    /// </summary>
    public static void RemoveAnyAnomalyDescriptor(SimulationObject districtProxy)
    {
        var anomalyTypeMappingDatabase = AnomalyTypeMappingDatabaseStatic.GetValues();
        foreach (var anomalyTypeMapping in anomalyTypeMappingDatabase)
        {
            if (anomalyTypeMapping.Layers == null || anomalyTypeMapping.Layers.Length == 0) continue;

            for (int layerIndex = 0; layerIndex < anomalyTypeMapping.Layers.Length; ++layerIndex)
            {
                if (anomalyTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (anomalyTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, anomalyTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Walks every biome mapping in the database and removes the descriptors of each layer that
    /// matches the class layer name and type. The biome the proxy actually has does not matter.
    /// </summary>
    public static void RemoveAnyBiomeTypeDescriptor(SimulationObject districtProxy)
    {
        var biomeTypeMappingDatabase = BiomeTypeMappingDatabaseStatic.GetValues();
        foreach (var biomeTypeMapping in biomeTypeMappingDatabase)
        {
            if (biomeTypeMapping.Layers == null || biomeTypeMapping.Layers.Length == 0) continue;

            for (int layerIndex = 0; layerIndex < biomeTypeMapping.Layers.Length; ++layerIndex)
            {
                if (biomeTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (biomeTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, biomeTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Walks every river mapping in the database and removes the descriptors of each layer that
    /// matches the class layer name and type. Mappings with no layers are skipped silently.
    /// </summary>
    public static void RemoveAnyRiverTypeDescriptor(SimulationObject districtProxy)
    {
        var riverTypeMappingDatabase = RiverTypeMappingDatabaseStatic.GetValues();
        foreach (var riverTypeMapping in riverTypeMappingDatabase)
        {
            if (riverTypeMapping.Layers == null || riverTypeMapping.Layers.Length == 0) continue;

            for (int layerIndex = 0; layerIndex < riverTypeMapping.Layers.Length; ++layerIndex)
            {
                if (riverTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (riverTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, riverTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Walks every terrain mapping in the database and removes the descriptors of each layer that
    /// matches the class layer name and type, so no terrain layer descriptor is left on the proxy.
    /// </summary>
    public static void RemoveAnyTerrainTypeDescriptor(SimulationObject districtProxy)
    {
        var terrainTypeMappingDatabase = TerrainTypeMappingDatabaseStatic.GetValues();
        foreach (var terrainTypeMapping in terrainTypeMappingDatabase)
        {
            if (terrainTypeMapping.Layers == null || terrainTypeMapping.Layers.Length == 0) continue;

            for (int layerIndex = 0; layerIndex < terrainTypeMapping.Layers.Length; ++layerIndex)
            {
                if (terrainTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (terrainTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, terrainTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Same lookup-and-filter steps as RemoveAnomalyDescriptor, applied to the biome mapping named
    /// by biomeTypeName. An empty name or an unknown name does nothing.
    /// </summary>
    public static void RemoveBiomeTypeDescriptor(SimulationObject districtProxy, StaticString biomeTypeName)
    {
        if (StaticString.IsNullOrEmpty(biomeTypeName)) return;

        BiomeTypeMapping biomeTypeMapping;
        if (BiomeTypeMappingDatabaseStatic.TryGetValue(biomeTypeName, out biomeTypeMapping))
        {
            if (biomeTypeMapping.Layers == null)
            {
                Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", biomeTypeName);
                return;
            }

            for (int layerIndex = 0; layerIndex < biomeTypeMapping.Layers.Length; ++layerIndex)
            {
                if (biomeTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (biomeTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, biomeTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Same lookup-and-filter steps, applied to the river mapping named by riverTypeName. Only
    /// layers matching the class layer name and type are removed.
    /// </summary>
    public static void RemoveRiverTypeDescriptor(SimulationObject districtProxy, StaticString riverTypeName)
    {
        if (StaticString.IsNullOrEmpty(riverTypeName)) return;

        RiverTypeMapping riverTypeMapping;
        if (RiverTypeMappingDatabaseStatic.TryGetValue(riverTypeName, out riverTypeMapping))
        {
            if (riverTypeMapping.Layers == null)
            {
                Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", riverTypeName);
                return;
            }

            for (int layerIndex = 0; layerIndex < riverTypeMapping.Layers.Length; ++layerIndex)
            {
                if (riverTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (riverTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, riverTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Same lookup-and-filter steps, applied to the terrain mapping named by terrainTypeName. A
    /// mapping with null layers only logs a warning.
    /// </summary>
    public static void RemoveTerrainTypeDescriptor(SimulationObject districtProxy, StaticString terrainTypeName)
    {
        if (StaticString.IsNullOrEmpty(terrainTypeName)) return;

        TerrainTypeMapping terrainTypeMapping;
        if (TerrainTypeMappingDatabaseStatic.TryGetValue(terrainTypeName, out terrainTypeMapping))
        {
            if (terrainTypeMapping.Layers == null)
            {
                Diagnostics.LogWarning("The terrain type mapping '{0}' has no layer.", terrainTypeName);
                return;
            }

            for (int layerIndex = 0; layerIndex < terrainTypeMapping.Layers.Length; ++layerIndex)
            {
                if (terrainTypeMapping.Layers[layerIndex].Name != DepartmentOfTheInterior.SimulationLayerName) continue;
                if (terrainTypeMapping.Layers[layerIndex].Type != DepartmentOfTheInterior.SimulationLayerType) continue;

                RemoveSimulationLayerDescriptors(districtProxy, terrainTypeMapping.Layers[layerIndex]);
            }
        }
    }

    /// <summary>
    /// Searches the camp's districts ring by ring for a spawn tile, starting at distance 0 from the
    /// camp centre and growing by one each pass. It returns the first free, valid, passable and
    /// stoppable tile found. Improvement and exploitation districts are never considered.
    /// </summary>
    public static bool TryGetWorldPositionForNewArmyFromCamp(Camp camp, IPathfindingService pathFindingService, PathfindingContext pathfindingContext, out WorldPosition worldPosition)
    {
        worldPosition = WorldPosition.Invalid;
        bool hasFoundValidArmyWorldPosition = true;
        bool turnCompleted = false;
        int distanceToCenter = 0;
        while (hasFoundValidArmyWorldPosition && !turnCompleted)
        {
            // The pass is marked complete unless some eligible district lies exactly at the
            // current distance. A distance with no eligible district therefore ends the search,
            // and districts farther out are not tried.
            turnCompleted = true;

            for (int districtIndex = 0; districtIndex < camp.Districts.Count; districtIndex++)
            {
                if ((camp.Districts[districtIndex].Type == DistrictType.Improvement) || (camp.Districts[districtIndex].Type == DistrictType.Exploitation))
                {
                    continue;
                }

                int distance = WorldPositionningServiceStatic.GetDistance(camp.WorldPosition, camp.Districts[districtIndex].WorldPosition);
                if (distance == distanceToCenter)
                {
                    // This is cleared before the occupancy test, so a ring made only of occupied
                    // tiles still moves the search on to the next distance.
                    turnCompleted = false;
                    Army army = WorldPositionningServiceStatic.GetArmyAtPosition(camp.Districts[districtIndex].WorldPosition);
                    if (army != null)
                    {
                        continue;
                    }
                    if (DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(camp.Districts[districtIndex].WorldPosition, PathfindingMovementCapacity.Ground | PathfindingMovementCapacity.Water))
                    {
                        // The tile must be both passable and stoppable for the given pathfinding
                        // context. Passing alone is not enough, since the army has to stand on the
                        // tile.
                        if (pathFindingService.IsTilePassable(camp.Districts[districtIndex].WorldPosition, pathfindingContext, 0) &&
                             pathFindingService.IsTileStopable(camp.Districts[districtIndex].WorldPosition, pathfindingContext, 0))
                        {
                            worldPosition = camp.Districts[districtIndex].WorldPosition;
                            return true;
                        }
                    }
                }
            }
            // Example: with districts at distances 0, 1 and 1, and both ring-1 tiles occupied, the
            // passes at 0 and 1 find nothing. The pass at 2 sees no district, leaves turnCompleted
            // true, and the method returns false.
            distanceToCenter++;
        }
        return false;
    }

    /// <summary>
    /// Follows the same ring-by-ring search as TryGetWorldPositionForNewArmyFromCamp. The
    /// difference is that exploitation districts are skipped only while another empire besieges the
    /// city. Improvement districts are always skipped.
    /// </summary>
    public static bool TryGetWorldPositionForNewArmyFromCity(City city, IPathfindingService pathFindingService, PathfindingContext pathfindingContext, out WorldPosition worldPosition)
    {
        worldPosition = WorldPosition.Invalid;
        // A non-null BesiegingEmpire makes the outer exploitation tiles ineligible, so armies
        // spawn only on the city's own district tiles during a siege.
        bool isCityBesiegedByEnnemy = (city.BesiegingEmpire != null);
        bool hasFoundValidArmyWorldPosition = true;
        bool turnCompleted = false;
        int distanceToCenter = 0;
        while (hasFoundValidArmyWorldPosition && !turnCompleted)
        {
            turnCompleted = true;

            for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
            {
                if ((city.Districts[districtIndex].Type == DistrictType.Improvement) || (isCityBesiegedByEnnemy && city.Districts[districtIndex].Type == DistrictType.Exploitation))
                {
                    continue;
                }

                int distance = WorldPositionningServiceStatic.GetDistance(city.WorldPosition, city.Districts[districtIndex].WorldPosition);
                if (distance == distanceToCenter)
                {
                    turnCompleted = false;
                    Army army = WorldPositionningServiceStatic.GetArmyAtPosition(city.Districts[districtIndex].WorldPosition);
                    if (army != null)
                    {
                        continue;
                    }
                    if (DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(city.Districts[districtIndex].WorldPosition, PathfindingMovementCapacity.Ground | PathfindingMovementCapacity.Water))
                    {
                        if (pathFindingService.IsTilePassable(city.Districts[districtIndex].WorldPosition, pathfindingContext, 0) &&
                             pathFindingService.IsTileStopable(city.Districts[districtIndex].WorldPosition, pathfindingContext, 0))
                        {
                            worldPosition = city.Districts[districtIndex].WorldPosition;
                            return true;
                        }
                    }
                }
            }
            distanceToCenter++;
        }
        return false;
    }

    #endregion

    #region Instance Public Method

    /// <summary>
    /// The round-up tag on the city decides the direction: a city without the tag starts round-up,
    /// and a city with it stops. If the descriptor database cannot be obtained, the method logs an
    /// error and changes nothing.
    /// </summary>
    public void ToggleCityRoundUp(City city)
    {
        var simulationDescriptorDataBase = Databases.GetDatabase<SimulationDescriptor>(false);
        if (simulationDescriptorDataBase == null)
        {
            Diagnostics.LogError("Fail getting simulation descriptor database.");
            return;
        }
        if(!city.SimulationObject.Tags.Contains(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName))
        {
            StartRoundUp(city);
        }
        else
        {
            StopRoundUp(city);
        }
    }

    /// <summary>
    /// Adds the round-up descriptor only when its tag is absent, so calling this twice does not
    /// stack it. The progress base value is reset to 0 on every call. If the database has no such
    /// descriptor, no tag is added, but progress is still set to 0.
    /// </summary>
    public void StartRoundUp(City city)
    {
        if (city == null)
        {
            Diagnostics.LogError("City can't be null");
            return;
        }
        if (!city.SimulationObject.Tags.Contains(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName))
        {
            var simulationDescriptorDataBase = Databases.GetDatabase<SimulationDescriptor>(false);
            var simDescriptor = simulationDescriptorDataBase.GetValue(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName);
            if (simDescriptor != null)
                city.AddDescriptor(simDescriptor, false);
        }
        city.SetPropertyBaseValue(SimulationProperties.RoundUpProgress, 0);
    }

    /// <summary>
    /// Removes the round-up descriptor when its tag is present and always sets the progress base
    /// value to -1. StartRoundUp uses 0 for the same property.
    /// </summary>
    public void StopRoundUp(City city)
    {
        if (city == null)
        {
            Diagnostics.LogError("City can't be null");
            return;
        }
        if (city.SimulationObject.Tags.Contains(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName))
        {
            city.RemoveDescriptorByName(DepartmentOfTheInterior.CityStatusRoundUpDescriptorName);
        }
        city.SetPropertyBaseValue(SimulationProperties.RoundUpProgress, -1);
    }
    #endregion

    #region Static Private Method
    /// <summary>
    /// Turns an existing district into the given type at level 0. The DistrictLevel0 descriptor is
    /// added only when its tag is missing. The type descriptor is then swapped in under the name
    /// "DistrictType" plus the enum name; for example, Exploitation gives
    /// "DistrictTypeExploitation".
    /// </summary>
    private static void ApplyDistrictType(District district, DistrictType districtType, StaticString districtDescriptorType = null)
    {
        district.Type = districtType;
        district.SetLevel(0, true);

        SimulationDescriptor simulationDescriptor;
        if (!district.SimulationObject.Tags.Contains("DistrictLevel0") &&
                DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("DistrictLevel0", out simulationDescriptor))
        {
            district.AddDescriptor(simulationDescriptor, false);
        }

        string name = string.Format("DistrictType{0}", districtType);
        if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(name, out simulationDescriptor))
        {
            district.SwapDescriptor(simulationDescriptor);
        }
        else
        {
            // Type and level are already changed when this error is logged, so a missing type
            // descriptor leaves the district retyped but without its type descriptor.
            Diagnostics.LogError("Unable to retrieve the simulation descriptor (name: '{0}', type: {1}) from the database.", name, districtType);
        }
    }

    /// <summary>
    /// Works on a proxy rather than a District. It adds DistrictLevel0 and the "DistrictType"+enum
    /// descriptor with plain AddDescriptor, with no tag check and no swap.
    /// </summary>
    private static void ApplyDistrictTypeDescriptor(SimulationObject districtProxy, DistrictType districtType)
    {
        SimulationDescriptor simulationDescriptor;
        if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("DistrictLevel0", out simulationDescriptor))
        {
            districtProxy.AddDescriptor(simulationDescriptor);
        }

        string name = string.Format("DistrictType{0}", districtType);
        if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(name, out simulationDescriptor))
        {
            districtProxy.AddDescriptor(simulationDescriptor);
        }
        else
        {
            Diagnostics.LogError("Unable to retrieve the '{0}' simulation descriptor from the database.", name);
        }
    }

    /// <summary>
    /// Converts the raw terrain byte into its mapping name and delegates to the name-based
    /// overload. A byte with no mapped name logs a warning and adds nothing.
    /// </summary>
    private static void ApplyTerrainTypeDescriptor(SimulationObject districtProxy, byte terrainType)
    {
        StaticString terrainTypeName = DepartmentOfTheInterior.WorldPositionningServiceStatic.GetTerrainTypeMappingName(terrainType);
        if (StaticString.IsNullOrEmpty(terrainTypeName))
        {
            Diagnostics.LogWarning("Unable to retrieve the '{0}' terrain type from the terrain type mapping table.", terrainType);
            return;
        }

        ApplyTerrainTypeDescriptor(districtProxy, terrainTypeName);
    }

    /// <summary>
    /// Forwards to the world effect service, which adds its modifier descriptors for the tile. The
    /// districtIsProxy flag is passed through unchanged.
    /// </summary>
    private static void ApplyWorldEffectTypeDescriptor(SimulationObject district, WorldPosition worldPosition, bool districtIsProxy)
    {
        WorldEffectServiceStatic.AddFidsModifierDescriptors(district, worldPosition, districtIsProxy);
    }

    /// <summary>
    /// Applies point-of-interest descriptors for every point in the tile's region that sits on
    /// worldPosition. There is no break, so each point sharing the tile is applied.
    /// </summary>
    private static void ApplyPointOfInterestDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, WorldPosition worldPosition, DistrictType districtType)
    {
        Region region = WorldPositionningServiceStatic.GetRegion(worldPosition);
        for (int pointOfInterestIndex = 0; pointOfInterestIndex < region.PointOfInterests.Length; pointOfInterestIndex++)
        {
            if (region.PointOfInterests[pointOfInterestIndex].WorldPosition == worldPosition)
            {
                ApplyPointOfInterestDescriptors(empire, districtProxy, region.PointOfInterests[pointOfInterestIndex], districtType);
            }
        }
    }

    /// <summary>
    /// Adds descriptors for one point to a proxy, and may also change the point itself. A point
    /// hidden from the empire gets nothing, including the district-on-point swap at the end. The
    /// same three-part test as IsPointOfInterestVisible decides this.
    /// </summary>
    private static void ApplyPointOfInterestDescriptors(Cyrotor.Unity.Game.Empire empire, SimulationObject districtProxy, PointOfInterest pointOfInterest, DistrictType districtType)
    {
        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();

        SimulationDescriptor simulationDescriptor;
        string visibilityTechnology;
        if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out visibilityTechnology) &&
            pointOfInterest.PointOfInterestImprovement == null &&
            departmentOfScience.GetTechnologyState(visibilityTechnology) != DepartmentOfScience.ConstructibleElement.State.Researched)
        {
            return;
        }

        string districtBonus;
        // The point's DistrictBonus entry names a descriptor. That descriptor is added only when
        // both the entry and the database entry exist.
        if (pointOfInterest.PointOfInterestDefinition.TryGetValue("DistrictBonus", out districtBonus) &&
             DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(districtBonus, out simulationDescriptor))
        {
            districtProxy.AddDescriptor(simulationDescriptor);
        }

        if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("TerrainTagPointOfInterest", out simulationDescriptor))
        {
            districtProxy.AddDescriptor(simulationDescriptor);
        }
        // Every visible point adds TerrainTagPointOfInterest. Points of type "QuestLocation" also
        // add TerrainTagQuestLocation.
        if (pointOfInterest.Type == "QuestLocation" &&
             DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue("TerrainTagQuestLocation", out simulationDescriptor))
        {
            districtProxy.AddDescriptor(simulationDescriptor);
        }

        ApplyDistrictDescriptorOnPointOfInterest(pointOfInterest, districtType);
    }

    /// <summary>
    /// Position-based form: finds every point in the region on that tile and passes each one to the
    /// point overload.
    /// </summary>
    private static void ApplyDistrictDescriptorOnPointOfInterest(WorldPosition worldPosition, DistrictType districtType)
    {
        Region region = WorldPositionningServiceStatic.GetRegion(worldPosition);
        for (int pointOfInterestIndex = 0; pointOfInterestIndex < region.PointOfInterests.Length; pointOfInterestIndex++)
        {
            if (region.PointOfInterests[pointOfInterestIndex].WorldPosition == worldPosition)
            {
                ApplyDistrictDescriptorOnPointOfInterest(region.PointOfInterests[pointOfInterestIndex], districtType);
            }
        }
    }

    /// <summary>
    /// Swaps the PointOfInterestOnDistrict descriptor onto the point only when District.IsACityTile
    /// accepts the district type. For other types nothing is added or removed.
    /// </summary>
    private static void ApplyDistrictDescriptorOnPointOfInterest(PointOfInterest pointOfInterest, DistrictType districtType)
    {
        SimulationDescriptor pointOfInterestOnDistrictDescriptor;
        if (District.IsACityTile(districtType) &&
             DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(DepartmentOfTheInterior.PointOfInterestOnDistrict, out pointOfInterestOnDistrictDescriptor))
        {
            pointOfInterest.SwapDescriptor(pointOfInterestOnDistrictDescriptor);
        }
    }

    /// <summary>
    /// Each sample's Value is used as a descriptor name. A missing name logs a warning and the loop
    /// goes on, so one bad sample does not block the others.
    /// </summary>
    private static void ApplySimulationLayerDescriptors(SimulationObject districtProxy, SimulationLayer simulationLayer)
    {
        SimulationDescriptor simulationDescriptor;
        for (int sampleIndex = 0; sampleIndex < simulationLayer.Samples.Length; sampleIndex++)
        {
            if (DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(simulationLayer.Samples[sampleIndex].Value, out simulationDescriptor))
            {
                districtProxy.AddDescriptor(simulationDescriptor);
            }
            else
            {
                Diagnostics.LogWarning("Unable to retrieve the '{0}' descriptor from the database.", simulationLayer.Samples[sampleIndex].Value);
            }
        }
    }

    /// <summary>
    /// Removes from the converted village every descriptor of type "LeachByConversion".
    /// </summary>
    private static void ClearResourceOnConvertedVillage(Empire converter, PointOfInterest convertedPointOfInterest)
    {
        convertedPointOfInterest.RemoveDescriptorByType("LeachByConversion");
    }

    /// <summary>
    /// Counts, per LeachByConversionDescriptor name, the region's resource deposits the converter
    /// could improve with its current technology. Each name then becomes a descriptor on the
    /// village and a property holding that count. The two lists run in parallel: index i of the
    /// counts belongs to index i of the names.
    /// </summary>
    private static void GenerateResourceForConvertedVillages(Cyrotor.Unity.Game.Empire converter, PointOfInterest convertedPointOfInterest)
    {
        DepartmentOfIndustry departmentOfIndustry = converter.GetAgency<DepartmentOfIndustry>();
        // Only improvements the converter's industry database reports as available are matched
        // against deposits.
        ConstructibleElement[] exploitedPointOfInterestImprovements = departmentOfIndustry.ConstructibleElementDatabase.GetAvailableConstructibleElements(PointOfInterestImprovementDefinition.ReadOnlyCategory);
        List<StaticString> wordlDescriptors = new List<StaticString>();
        List<int> wordlDescriptorsIndex = new List<int>();
        SimulationDescriptor descriptor;
        Region region = convertedPointOfInterest.Region;

        for (int poiIndex = 0; poiIndex < region.PointOfInterests.Length; poiIndex++)
        {
            PointOfInterest pointOfInterest = region.PointOfInterests[poiIndex];
            if (pointOfInterest.Type != "ResourceDeposit")
            {
                continue;
            }

            for (int constructibleIndex = 0; constructibleIndex < exploitedPointOfInterestImprovements.Length; constructibleIndex++)
            {
                PointOfInterestImprovementDefinition improvementDefinition = exploitedPointOfInterestImprovements[constructibleIndex] as PointOfInterestImprovementDefinition;
                // A deposit counts when some available improvement uses its template and the
                // converter meets that improvement's technology prerequisites. The break stops at
                // the first such improvement, so each deposit is counted at most once.
                if (improvementDefinition != null && improvementDefinition.PointOfInterestTemplateName == pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName &&
                     DepartmentOfTheTreasury.CheckConstructiblePrerequisites(converter, improvementDefinition, ConstructionFlags.Technology))
                {
                    string UI_Desc;
                    if (pointOfInterest.PointOfInterestDefinition.TryGetValue("LeachByConversionDescriptor", out UI_Desc))
                    {
                        // Example: deposits naming A, A and B give names [A, B] and counts [2, 1].
                        // A first sighting appends the name with count 0, and the increment then
                        // raises it to 1.
                        int wordDescriptorIndex = wordlDescriptors.IndexOf(UI_Desc);
                        if (wordDescriptorIndex < 0)
                        {
                            wordDescriptorIndex = wordlDescriptors.Count;
                            wordlDescriptors.Add(UI_Desc);
                            wordlDescriptorsIndex.Add(0);
                        }
                        ++wordlDescriptorsIndex[wordDescriptorIndex];
                    }
                    break;
                }
            }
        }
        Diagnostics.Assert(wordlDescriptorsIndex.Count == wordlDescriptors.Count);
        for (int descriptorIndex = 0; descriptorIndex < wordlDescriptors.Count; descriptorIndex++)
        {
            // The descriptor is added only when its tag is missing. A name absent from the
            // database is skipped, and its property is not set either.
            if (convertedPointOfInterest.SimulationObject.Tags.Contains(wordlDescriptors[descriptorIndex]) == false)
            {
                if (!DepartmentOfTheInterior.SimulationDescriptorDatabaseStatic.TryGetValue(wordlDescriptors[descriptorIndex], out descriptor))
                {
                    continue;
                }
                convertedPointOfInterest.AddDescriptor(descriptor, false);
            }
            // The count is written as a base value rather than added to, so running this again
            // after more deposits become exploitable replaces the old number. Names not found on
            // this pass keep whatever value they had.
            convertedPointOfInterest.SetPropertyBaseValue(wordlDescriptors[descriptorIndex], wordlDescriptorsIndex[descriptorIndex]);
        }
    }

    /// <summary>
    /// Rebuilds a district's descriptors when its river tag and the world's river data disagree. A
    /// district tagged as river on a tile with no river mapping is rebuilt, as is an untagged
    /// district on a river tile. Matching districts are left alone.
    /// </summary>
    private static void VerifyDistrictRiver(City city)
    {
        for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
        {
            short riverId = WorldPositionningServiceStatic.GetRiverId(city.Districts[districtIndex].WorldPosition);
            StaticString riverTypeName = WorldPositionningServiceStatic.GetRiverTypeMappingName(riverId);
            bool registered = city.Districts[districtIndex].SimulationObject.Tags.Contains("TerrainTagRiver");
            if ((registered && StaticString.IsNullOrEmpty(riverTypeName)) || (!registered && !StaticString.IsNullOrEmpty(riverTypeName)))
            {
                // The type is read before every descriptor is removed, and is passed back when the
                // descriptors are applied again.
                DistrictType districtType = city.Districts[districtIndex].Type;
                city.Districts[districtIndex].SimulationObject.RemoveAllDescriptors();
                ApplyDistrictDescriptors(city.Empire, city.Districts[districtIndex], districtType);
            }
        }
    }

    /// <summary>
    /// Reapplies the district-on-point swap for every district tile of the city. Only city-tile
    /// types change anything.
    /// </summary>
    private static void VerifyDistrictDescriptorOnPointOfInterest(City city)
    {
        for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
        {
            ApplyDistrictDescriptorOnPointOfInterest(city.Districts[districtIndex].WorldPosition, city.Districts[districtIndex].Type);
        }
    }

    /// <summary>
    /// Brings districts above the city's maximum district level down to that maximum. Example: with
    /// a maximum of 2 and a district at level 4, the DistrictLevel4 and DistrictLevel3 descriptors
    /// are removed if tagged, and the district is then set to level 2.
    /// </summary>
    private static void VerifyDistrictLevel(City city)
    {
        int maximumDistrictLevel = (int) city.GetPropertyValue(SimulationProperties.MaximumDistrictLevel);
        for (int districtIndex = 0; districtIndex < city.Districts.Count; districtIndex++)
        {
            int districtLevel = (int) city.Districts[districtIndex].GetPropertyValue(SimulationProperties.Level);
            if (districtLevel > maximumDistrictLevel)
            {
                // The loop stops above the maximum, so the DistrictLevel descriptor for the
                // maximum level and those below it stay on the district.
                for (int level = districtLevel; level > maximumDistrictLevel; level--)
                {
                    string descriptorName = string.Concat("DistrictLevel", level);
                    if (city.Districts[districtIndex].SimulationObject.Tags.Contains(descriptorName))
                    {
                        city.Districts[districtIndex].RemoveDescriptorByName(descriptorName);
                    }
                }
                city.Districts[districtIndex].SetLevel(maximumDistrictLevel, true);
            }
        }
    }

    #endregion
}
