/*
 * Handles events and turn-phase steps for an empire's interior department: creating districts,
 * undoing faction assimilation, reacting to finished constructions and unlocked technologies,
 * checking whether the turn may end, and running per-turn city updates. The construction handlers
 * act in one of three ways. Some change the city directly, such as adding an improvement or
 * marking it for razing. Some post an order through the empire's server player controller. Others
 * queue an order in pendingDistrictConstructions or pendingExtensions and unregister the
 * construction entity. The turn-phase coroutines take a context and a name, loop over this.cities,
 * and end with yield break without yielding, so each finishes in one step. Shared state includes
 * the cities list, the assimilated faction list with its simulation object, and a per-trait
 * reference count.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Communication.Transaction;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Xml;

#endregion

public partial class DepartmentOfTheInterior
{
    #region Methods

    /// <summary>
    /// Builds a district with the given GUID and position, then applies district, point-of-interest
    /// and world-effect descriptors in that order before setting Type. Every type except
    /// Exploitation also clears an orb spawn tile at the position.
    /// </summary>
    private District CreateDistrict(
        GameEntityGUID guid,
        WorldPosition worldPosition,
        DistrictType districtType,
        StaticString terrainTypeName,
        StaticString biomeTypeName,
        StaticString anomalyTypeName,
        StaticString riverTypeName)
    {
        var district = new District(guid)
        {
            WorldPosition = worldPosition
        };

        // The orb service can be absent from the game's services. In that case spawn-tile removal
        // is skipped. Exploitation districts leave the tile in place.
        IOrbService orbService = this.GameService.Game.Services.GetService<IOrbService>();
        if (orbService != null && districtType != DistrictType.Exploitation)
        {
            orbService.RemoveSpawnTileAtWorldPosition(worldPosition);
        }

        ApplyDistrictDescriptors(
            district,
            districtType,
            terrainTypeName,
            biomeTypeName,
            anomalyTypeName,
            riverTypeName,
            true);

        // Point-of-interest descriptors get districtType as an argument because district.Type is
        // not assigned yet at this point.
        ApplyPointOfInterestDescriptors(
            this.Empire,
            district,
            district.WorldPosition,
            districtType);

        ApplyWorldEffectTypeDescriptor(
                district,
                district.WorldPosition,
                false);

        // The type is set only after the descriptor and point-of-interest steps;
        // ApplyPointOfInterestDescriptors above is given districtType directly.
        district.Type = districtType;

        return district;
    }

    /// <summary>
    /// Factions are matched by name, not by reference, so every assimilated entry sharing the name
    /// is removed together. When no entry matches, the method does nothing and raises no
    /// notification. Otherwise it removes the affinity descriptor, may detach the shared simulation
    /// object, releases trait references and finally raises a Remove notification.
    /// </summary>
    private void DeassimilateFaction(Faction faction)
    {
        if (this.assimilatedFactions.Exists(delegate(Faction match) { return match.Name == faction.Name; }))
        {
            this.assimilatedFactions.RemoveAll(delegate(Faction match) { return match.Name == faction.Name; });
            // The tag check keeps the code from removing an affinity descriptor the shared object
            // does not carry.
            if (this.assimilatedFactionSimulationObject.Tags.Contains((StaticString)faction.Affinity))
            {
                this.assimilatedFactionSimulationObject.RemoveDescriptorByName(faction.Affinity);
            }

            // The shared object is detached only once no assimilated factions remain and only if
            // it is currently parented to the empire's simulation object. While other factions
            // remain, it stays attached.
            if (this.assimilatedFactions.Count == 0 && this.assimilatedFactionSimulationObject.Parent == this.Empire.SimulationObject)
            {
                this.Empire.SimulationObject.RemoveChild(this.assimilatedFactionSimulationObject);
            }

            var minorFaction = faction as MinorFaction;
            // The trait sequence is turned into an array before the loop over the faction's
            // assimilation traits.
            FactionTrait[] traits = FactionTrait.EnumerableTraits(minorFaction.AssimilationTraits).ToArray();
            if (traits != null)
            {
                for (int i = 0; i < traits.Length; i++)
                {
                    FactionTrait trait = traits[i];
                    if (trait != null)
                    {
                        // Remove the trait only when no one use it.
                        if (this.factionTraitReferenceCount.ContainsKey(trait) == false)
                        {
                            continue;
                        }

                        // Each de-assimilated faction that carries a trait lowers its count by
                        // one, and descriptors come off the empire only at zero. Example: a count
                        // of 2 drops to 1 and the descriptors stay; a second removal drops it to
                        // 0, the descriptors are removed and the key is deleted.
                        this.factionTraitReferenceCount[trait]--;
                        if (this.factionTraitReferenceCount[trait] > 0)
                        {
                            continue;
                        }

                        if (trait.SimulationDescriptorReferences != null)
                        {
                            for (int j = 0; j < trait.SimulationDescriptorReferences.Length; j++)
                            {
                                SimulationDescriptor factionSimulationDescriptor;
                                // A reference name missing from the descriptor database is logged
                                // as a warning, and the loop goes on with the remaining
                                // references. In the message, {0} is the trait name and {1} is the
                                // reference.
                                if (this.SimulationDescriptorDatabase.TryGetValue(trait.SimulationDescriptorReferences[j], out factionSimulationDescriptor))
                                {
                                    this.Empire.RemoveDescriptor(factionSimulationDescriptor);
                                }
                                else
                                {
                                    Diagnostics.LogWarning("Failed to find the descriptor for (reference name: '{1}') on trait (name: '{0}').", trait.Name, trait.SimulationDescriptorReferences[j]);
                                }
                            }
                        }

                        // The key is deleted once the count is no longer positive, so no zero
                        // entry for this trait stays in the dictionary.
                        this.factionTraitReferenceCount.Remove(trait);
                    }
                }
            }

            this.OnAssimilatedFactionsCollectionChanged(faction, CollectionChangeAction.Remove);
        }
    }

    // Reacts to the completion of a city improvement construct.
    private void DepartmentOfIndustry_CityImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        // These asserts are the preconditions. The context must be a City held by this department,
        // and the element must be a city improvement, either regular or national. Only Completed
        // actions do anything.
        Diagnostics.Assert(e.Context is City);
        var cityContext = e.Context as City;
        Diagnostics.Assert(this.cities.Contains(cityContext));
        Diagnostics.Assert(e.Construction.ConstructibleElement != null);
        Diagnostics.Assert(
            e.Construction.ConstructibleElement.Category == CityImprovementDefinition.ReadOnlyCategory ||
            e.Construction.ConstructibleElement.Category == CityImprovementDefinition.ReadOnlyNationalCategory);
        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                var construction = e.Construction;
                // The new improvement entity reuses the construction's GUID.
                CityImprovement cityImprovement = CreateCityImprovement(construction.ConstructibleElement, construction.GUID);

                AddCityImprovement(cityContext, cityImprovement);
                // The refresh follows the add so the city's simulation values include the new
                // improvement.
                cityContext.Refresh(false);
                // updating cadastral map in case of roads construction
                if (e.Construction.ConstructibleElement.Name == "CityImprovementRoads")
                {
                    // The ground capacity flag is set on the city's cadastral map directly. The
                    // matching Connect order, positioned at the construction, is posted only when
                    // the empire has a server player controller.
                    cityContext.CadastralMap.ConnectedMovementCapacity |= PathfindingMovementCapacity.Ground;
                    PlayerController serverPlayerController = (this.Empire as Empire).PlayerControllers.Server;
                    if (serverPlayerController != null)
                    {
                        OrderUpdateCadastralMap order = new OrderUpdateCadastralMap(this.Empire.Index, cityContext, PathfindingMovementCapacity.Ground, CadastralMapOperation.Connect);
                        order.WorldPosition = e.Construction.WorldPosition;
                        serverPlayerController.PostOrder(order);
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// When a booster generator finishes, this posts an order to buy out and activate the booster
    /// named by the generator's definition. The order goes through the server player controller,
    /// and nothing is posted when that controller is null.
    /// </summary>
    private void DepartmentOfIndustry_BoosterGeneratorConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Diagnostics.Assert(e.Context is City);
        var cityContext = e.Context as City;
        Diagnostics.Assert(this.cities.Contains(cityContext));
        Diagnostics.Assert(e.Construction.ConstructibleElement != null);
        Diagnostics.Assert(e.Construction.ConstructibleElement.Category == BoosterGeneratorDefinition.ReadOnlyCategory);

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                PlayerController serverPlayerController = (this.Empire as Empire).PlayerControllers.Server;
                if (serverPlayerController != null)
                {
                    BoosterGeneratorDefinition boosterGeneratorDefinition = e.Construction.ConstructibleElement as BoosterGeneratorDefinition;
                    OrderBuyoutAndActivateBooster orderBuyoutAndActivateBooster = new OrderBuyoutAndActivateBooster(this.Empire.Index, boosterGeneratorDefinition.BoosterDefinitionName, 0, false);
                    serverPlayerController.PostOrder(orderBuyoutAndActivateBooster);
                }
                break;
            default:
                break;
        }
    }

    // Reacts to the completion of a daily city constructible action.
    private void DepartmentOfIndustry_CityConstructibleActionConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        // Asserts require a City of this department with a non-null element. Elements that are not
        // city constructible actions are ignored without any message.
        Diagnostics.Assert(e.Context is City);
        var cityContext = e.Context as City;
        Diagnostics.Assert(this.cities.Contains(cityContext));
        Diagnostics.Assert(e.Construction.ConstructibleElement != null);
        var cityConstructibleActionDefinition = e.Construction.ConstructibleElement as CityConstructibleActionDefinition;
        if (cityConstructibleActionDefinition != null)
        {
            switch (e.Action)
            {
                case ConstructionChangeEventAction.Completed:
                    // Raze and Migrate both add the razed status descriptor and schedule razing
                    // for the next turn. They differ in two flags. Raze takes the region-building
                    // flag from DoesRazingDetroyRegionBuilding and injures spies, while Migrate
                    // sets both flags false. If the razed descriptor is missing from the database,
                    // neither action changes the city. Any other action name is logged as an
                    // error.
                    switch (cityConstructibleActionDefinition.Action)
                    {
                        case "Raze":
                            SimulationDescriptor simulationDescriptor;
                            if (this.SimulationDescriptorDatabase.TryGetValue(City.TagCityStatusRazed, out simulationDescriptor))
                            {
                                cityContext.AddDescriptor(simulationDescriptor, true);
                                // Example: an action completed on turn 12 sets
                                // TurnWhenToProceedWithRazing to 13.
                                cityContext.TurnWhenToProceedWithRazing = ((Game)this.GameService.Game).Turn + 1;
                                cityContext.ShouldRazeRegionBuildingWithSelf = DoesRazingDetroyRegionBuilding;
                                cityContext.ShouldInjureSpyOnRaze = true;
                            }
                            break;
                        case "Migrate":
                            simulationDescriptor = null;
                            if (this.SimulationDescriptorDatabase.TryGetValue(City.TagCityStatusRazed, out simulationDescriptor))
                            {
                                cityContext.AddDescriptor(simulationDescriptor, true);
                                cityContext.TurnWhenToProceedWithRazing = ((Game)this.GameService.Game).Turn + 1;
                                cityContext.ShouldRazeRegionBuildingWithSelf = false;
                                cityContext.ShouldInjureSpyOnRaze = false;
                            }
                            break;
                        default:
                            Diagnostics.LogError("Unhandled city constructible action (name: '{0}', action: '{1}').", cityConstructibleActionDefinition.Name, cityConstructibleActionDefinition.Action);
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Returns early for elements that are not constructible districts and when the empire has no
    /// server player controller. In both cases the construction entity is not unregistered.
    /// </summary>
    private void DepartmentOfIndustry_ConstructibleDistrictConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Diagnostics.Assert(e.Context is City);
        var constructibleDistrictDefintion = e.Construction.ConstructibleElement as ConstructibleDistrictDefinition;
        if (constructibleDistrictDefintion == null)
        {
            return;
        }

        PlayerController serverPlayerController = (this.Empire as Empire).PlayerControllers.Server;

        if (serverPlayerController == null)
        {
            return;
        }

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                // Only a completed definition whose ConstructionName is "Camp" has an effect. It
                // queues an OrderCreateCamp at the construction's position in
                // pendingDistrictConstructions instead of posting it, then unregisters the
                // construction.
                switch (constructibleDistrictDefintion.ConstructionName)
                {
                    case "Camp":
                        var orderCreateCamp = new OrderCreateCamp(this.Empire.Index, e.Construction.WorldPosition, constructibleDistrictDefintion.UpdateCadastralMap);
                        this.pendingDistrictConstructions.Add(orderCreateCamp);
                        this.GameEntityRepositoryService.Unregister(e.Construction);
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A completed district improvement is queued in pendingExtensions as an order carrying the
    /// city, the element and the position, and the construction entity is unregistered. Unlike the
    /// camp handler, this one does not check for a server controller.
    /// </summary>
    private void DepartmentOfIndustry_DistrictImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Diagnostics.Assert(e.Context is City);
        var cityContext = e.Context as City;
        Diagnostics.Assert(this.cities.Contains(cityContext));
        Diagnostics.Assert(e.Construction.ConstructibleElement != null);
        Diagnostics.Assert(e.Construction.ConstructibleElement.Category == DistrictImprovementDefinition.ReadOnlyCategory);
        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                OrderCreateDistrictImprovement orderCreateDistrictImprovement = new OrderCreateDistrictImprovement(this.Empire.Index, cityContext, e.Construction.ConstructibleElement, e.Construction.WorldPosition);
                this.pendingExtensions.Add(orderCreateDistrictImprovement);
                this.GameEntityRepositoryService.Unregister(e.Construction);
                break;
            default:
                break;
        }
    }

    private void DepartmentOfIndustry_PointOfInterestImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        Diagnostics.Assert(e.Context is City);
        var cityContext = e.Context as City;
        Diagnostics.Assert(this.cities.Contains(cityContext));
        Diagnostics.Assert(e.Construction.ConstructibleElement != null);
        Diagnostics.Assert(e.Construction.ConstructibleElement.Category == PointOfInterestImprovementDefinition.ReadOnlyCategory);
        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                // The target point of interest is found by matching the construction's world
                // position within the city's region.
                PointOfInterest pointOfInterest = cityContext.Region.PointOfInterests.FirstOrDefault(match => match.WorldPosition == e.Construction.WorldPosition);
                if (pointOfInterest != null)
                {
                    List<StaticString> unlockedContent = new List<StaticString>();
                    // The improvement built is whichever definition GetBestImprovementDefinition
                    // returns, given the finished one and a fresh list. A null result builds
                    // nothing.
                    PointOfInterestImprovementDefinition improvementDefinition = GetBestImprovementDefinition(cityContext, pointOfInterest, e.Construction.ConstructibleElement as PointOfInterestImprovementDefinition, unlockedContent);
                    if (improvementDefinition != null)
                    {
                        this.BuildPointOfInterestImprovement(cityContext, pointOfInterest, improvementDefinition);
                    }
                }

                // The construction entity is unregistered even when no point of interest matched
                // or nothing was built.
                this.GameEntityRepositoryService.Unregister(e.Construction);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Makes three passes when a technology is unlocked. The first collects point-of-interest
    /// template names from the improvement definitions the technology unlocks. The second runs only
    /// if any were found and the empire is a major empire, and regenerates resources for its
    /// converted villages. The third walks every point of interest in every city's region,
    /// attaching newly visible ones and building or upgrading improvements on those whose template
    /// was unlocked.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
    {
        // Add the extracting POI from the TechTrees
        List<StaticString> unlockedContent = new List<StaticString>();
        if (e.ConstructibleElement is DepartmentOfScience.ConstructibleElement)
        {
            List<ConstructibleElement> unlockByTechnologyList = (e.ConstructibleElement as DepartmentOfScience.ConstructibleElement).GetUnlocksByTechnology();
            if (unlockByTechnologyList != null)
            {
                for (int i = 0; i < unlockByTechnologyList.Count; i++)
                {
                    PointOfInterestImprovementDefinition pointOfInterestImprovementDefinition = unlockByTechnologyList[i] as PointOfInterestImprovementDefinition;
                    if (pointOfInterestImprovementDefinition != null)
                    {
                        unlockedContent.Add(pointOfInterestImprovementDefinition.PointOfInterestTemplateName);
                    }
                }
            }
        }

        if (unlockedContent.Count > 0 && this.Empire is MajorEmpire)
        {
            MajorEmpire majorEmpire = this.Empire as MajorEmpire;
            if (majorEmpire != null && majorEmpire.ConvertedVillages != null)
            {
                for (int i = 0; i < majorEmpire.ConvertedVillages.Count; i++)
                {
                    // Resources are regenerated for every converted village, whichever templates
                    // were unlocked.
                    DepartmentOfTheInterior.GenerateResourceForConvertedVillages(this.Empire, majorEmpire.ConvertedVillages[i].PointOfInterest);
                }
            }
        }

        string requiredTechnology;
        // This list is created once, before the city loop, and the same instance is passed to
        // every GetBestImprovementDefinition call below.
        List<StaticString> unlockedImprovements = new List<StaticString>();
        for (int i = 0; i < this.cities.Count; i++)
        {
            City city = this.cities[i];

            for (int j = 0; j < city.Region.PointOfInterests.Length; j++)
            {
                PointOfInterest pointOfInterest = city.Region.PointOfInterests[j];
                // A point of interest whose VisibilityTechnology entry names the unlocked
                // technology is attached to the city and given this empire. The Children check
                // prevents attaching it a second time. Districts on its position then get
                // point-of-interest descriptors reapplied with their current type.
                if (pointOfInterest.PointOfInterestDefinition.TryGetValue("VisibilityTechnology", out requiredTechnology) && (StaticString)requiredTechnology == e.ConstructibleElement.Name && !city.SimulationObject.Children.Contains(pointOfInterest))
                {
                    city.AddChild(pointOfInterest);
                    pointOfInterest.Empire = this.Empire as Empire;

                    for (int k = 0; k < city.Districts.Count; k++)
                    {
                        if (city.Districts[k].WorldPosition == pointOfInterest.WorldPosition)
                        {
                            DepartmentOfTheInterior.ApplyPointOfInterestDescriptors(
                                this.Empire,
                                city.Districts[k],
                                pointOfInterest,
                                city.Districts[k].Type);
                        }
                    }
                }

                if (unlockedContent.Contains(pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName))
                {
                    // An unimproved point of interest gets a free improvement only where a
                    // non-Exploitation district of the city stands on it. The element returned
                    // through the out argument is not used afterwards.
                    if (pointOfInterest.PointOfInterestImprovement == null)
                    {
                        for (int k = 0; k < city.Districts.Count; k++)
                        {
                            if (pointOfInterest.WorldPosition == city.Districts[k].WorldPosition && city.Districts[k].Type != DistrictType.Exploitation)
                            {
                                ConstructibleElement constructibleElement;
                                BuildFreePointOfInterestImprovement(city, pointOfInterest, out constructibleElement);
                            }
                        }
                    }
                    else
                    {
                        // An already improved point of interest is rebuilt with the best
                        // definition for its current one, when a non-null definition is returned.
                        PointOfInterestImprovementDefinition bestImprovementDefinition = GetBestImprovementDefinition(city, pointOfInterest, pointOfInterest.PointOfInterestImprovement as PointOfInterestImprovementDefinition, unlockedImprovements);
                        if (bestImprovementDefinition != null)
                        {
                            this.BuildPointOfInterestImprovement(city, pointOfInterest, bestImprovementDefinition);
                        }
                    }
                }
            }
        }
    }

    
    /// <summary>
    /// Returns false when any city would starve or has an empty construction queue, and raises a
    /// notification for each such city. It checks every city instead of stopping at the first
    /// problem, so all of them are reported in one pass.
    /// </summary>
    private bool EndTurnValidator(bool force)
    {
        bool valid = true;
        // The warnings are raised only for the local active player's own empire, and only when the
        // end of turn is not forced. Otherwise the turn is always valid (so is it for a department
        // that found no player controllers, out of a game).
        if (this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.ActivePlayerController.Empire == this.Empire && force == false)
        {
            for (int i = 0; i < this.cities.Count; i++)
            {
                // Check if city is going to starve
                float netCityGrowth = this.cities[i].GetPropertyValue(SimulationProperties.NetCityGrowth);
                // Starvation is flagged when the growth stock plus a negative net growth falls
                // below the population's growth limit and the population is above 1. Example:
                // stock 8, net −5, limit 10 gives 3 < 10, so a city of 3 triggers the
                // notification. A city of 1 never does.
                if (netCityGrowth < 0)
                {
                    float populationCount = this.cities[i].GetPropertyValue(SimulationProperties.Population);
                    float growthLimit = this.GetGrowthLimit(populationCount);
                    float cityGrowthStock = this.cities[i].GetPropertyValue(SimulationProperties.CityGrowthStock);
                    if ((cityGrowthStock + netCityGrowth < growthLimit) && (this.cities[i].GetPropertyValue(SimulationProperties.Population) > 1))
                    {
                        EventService.Notify(new EventCityStarvation(Empire, this.cities[i]));
                        valid = false;
                    }
                }

                // Check if city is idle
                var constructions = this.departmentOfIndustry.GetConstructionQueue(this.cities[i]);
                if (constructions.Length == 0)
                {
                    EventService.Notify(new EventCityIdle(Empire, this.cities[i]));
                    valid = false;
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// The district is typed as Extension first because the point-of-interest step reads
    /// newExtension.Type. The extension count is incremented before UpdateDistrictLevel runs for
    /// the city and the new district.
    /// </summary>
    private void ExtendCityAt(City city, District newExtension)
    {
        ApplyDistrictType(newExtension, DistrictType.Extension, null);

        ApplyDistrictDescriptorOnPointOfInterest(newExtension.WorldPosition, newExtension.Type);

        city.ExtensionCount += 1;

        this.UpdateDistrictLevel(city, newExtension);
    }

    /// <summary>
    /// For each city, this recomputes population and then verifies the overall population.
    /// </summary>
    private IEnumerator GameClient_Turn_End_ComputeCityPopulation(string context, string name)
    {
        for (int i = 0; i < this.cities.Count; i++)
        {
            ComputeCityPopulation(this.cities[i], true);

            VerifyOverallPopulation(this.cities[i]);
        }

        yield break;
    }

    /// <summary>
    /// Runs only for major empires. Cities under siege and cities without a militia are skipped.
    /// The best militia design is looked up again for each city.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_UpdateMilitia(string context, string name)
    {
        if (this.Empire is MajorEmpire)
        {
            DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
            Diagnostics.Assert(departmentOfDefense != null);

            for (int i = 0; i < this.cities.Count; i++)
            {
                if (this.cities[i].BesiegingEmpire != null)
                {
                    continue;
                }
                
                if (this.cities[i].Militia == null)
                {
                    continue;
                }

                UnitDesign militiaUnitDesign = departmentOfDefense.FindBestUnitDesignAvailableForMilitiaUnits();

                List<Unit> replacementUnits = new List<Unit>();

                // Replacements are collected in a separate list because the militia's unit
                // collection is being enumerated here.
                foreach (Unit unit in this.cities[i].Militia.StandardUnits)
                {
                    // Militia units with an older model than the best design are replaced
                    // below. Units already at the best model are healed to
                    // maximum health instead. Each replacement reuses the old unit's GUID.
                    if(unit.UnitDesign.Model < militiaUnitDesign.Model)
                    {
                        var replacementUnit = DepartmentOfDefense.CreateUnitByDesign(unit.GUID, militiaUnitDesign);
                        replacementUnits.Add(replacementUnit);
                    }
                    else
                    {
                        float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
                        float health = unit.GetPropertyBaseValue(SimulationProperties.Health);
                        if(health < maximumHealth)
                        {
                            unit.SetPropertyBaseValue(SimulationProperties.Health, maximumHealth);
                        }
                    }
                }

                if(replacementUnits != null && replacementUnits.Count > 0)
                {
                    // Old units are removed, unregistered and disposed before the replacements are
                    // registered, because replacements share their GUIDs. Units that were healed
                    // stay in the militia.
                    for (int j = this.cities[i].Militia.StandardUnits.Count - 1; j >= 0; j--)
                    {
                        var unit = this.cities[i].Militia.StandardUnits[j];
                        if (unit.UnitDesign.Model >= militiaUnitDesign.Model)
                        {
                            continue;
                        }

                        this.cities[i].Militia.RemoveUnit(unit);
                        this.GameEntityRepositoryService.Unregister(unit.GUID);
                        unit.Dispose();
                    }

                    foreach (Unit replacementUnit in replacementUnits)
                    {
                        this.cities[i].Militia.AddUnit(replacementUnit);
                        this.GameEntityRepositoryService.Register(replacementUnit);
                    }
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Recomputes ownership for every city at the start of the turn.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_UpdateOwnership(string context, string name)
    {
        for (int i = 0; i < this.cities.Count; i++)
        {
            this.ComputeOwnership(this.cities[i]);
        }

        yield break;
    }

    /// <summary>
    /// Calls UpdateSiegeAtEndTurn once for each city at turn end.
    /// </summary>
    private IEnumerator GameClient_Turn_End_ComputeCityDefensePoint(string context, string name)
    {
        for (int i = 0; i < this.cities.Count; i++)
        {
            this.UpdateSiegeAtEndTurn(this.cities[i]);
        }

        yield break;
    }

    /// <summary>
    /// Advances each city's RoundUpProgress base value by one per turn, but only when it is not
    /// negative. Example: 0 becomes 1, while −1 stays −1. The cast to int truncates any fraction
    /// before the increment.
    /// </summary>
    private IEnumerator GameClient_Turn_End_ComputeRoundUpProgress(string context, string name)
    {
        for (int i = 0; i < this.cities.Count; i++)
        {
            int roundUpProgress = (int)this.cities[i].GetPropertyBaseValue(SimulationProperties.RoundUpProgress);

            if (roundUpProgress < 0)
            {
                continue;
            }

            this.cities[i].SetPropertyBaseValue(SimulationProperties.RoundUpProgress, roundUpProgress + 1);
        }

        yield break;
    }

    /// <summary>
    /// Runs on the server and does nothing without an intelligence department. It compares the
    /// computed progress with the computed activation turn. Example: progress 3 against activation
    /// 3 executes the round-up, while progress 0 never does, even when activation is 0.
    /// </summary>
    private IEnumerator GameServer_Turn_Ended_CheckRoundUpExecution(string context, string name)
    {
        if (this.departmentOfIntelligence == null)
        {
            yield break;
        }

        for (int i = 0; i < this.cities.Count; i++)
        {
            int roundUpProgress = (int)this.cities[i].GetPropertyValue(SimulationProperties.RoundUpProgress);
            int roundUpTurnToActivate = (int)this.cities[i].GetPropertyValue(SimulationProperties.RoundUpTurnToActivate);
            
            if (roundUpProgress > 0 && roundUpProgress >= roundUpTurnToActivate)
            {
                this.departmentOfIntelligence.ExecuteRoundUp(this.cities[i]);
            }
        }

        yield break;
    }
    
    /// <summary>
    /// Lowers the cooldown by one each turn while it is positive. The new base value is the current
    /// computed value minus one. Example: a computed 2.5 is stored as a base of 1.5.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_PopulationBuyoutCooldown(string context, string name)
    {
        float previousCooldown = this.Empire.GetPropertyValue(SimulationProperties.PopulationBuyoutCooldown);

        if (previousCooldown > 0)
        {
            previousCooldown--;
            this.Empire.SetPropertyBaseValue(SimulationProperties.PopulationBuyoutCooldown, previousCooldown);
        }

        yield break;
    }

    /// <summary>
    /// Each city's units and militia units gain their per-turn experience. Units in occupied
    /// fortresses gain it as well, skipping null fortresses and null units.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UnitExperiencePerTurnGain(string context, string name)
    {
        for (int i = 0; i < this.cities.Count; i++)
        {
            foreach (Unit unit in this.cities[i].Units)
            {
                float experience = unit.GetPropertyValue(SimulationProperties.UnitExperienceGainPerTurn);
                unit.GainXp(experience, false, true);
            }
            foreach (Unit unit in this.cities[i].Militia.Units)
            {
                float experience = unit.GetPropertyValue(SimulationProperties.UnitExperienceGainPerTurn);
                unit.GainXp(experience, false, true);
            }
        }

        for (int i = 0; i < this.OccupiedFortresses.Count; i++)
        {
            if(this.OccupiedFortresses[i] == null)
            {
                continue;
            }

            foreach (Unit unit in this.OccupiedFortresses[i].Units)
            {
                if (unit == null)
                {
                    continue;
                }

                float experience = unit.GetPropertyValue(SimulationProperties.UnitExperienceGainPerTurn);
                unit.GainXp(experience, false, true);
            }
        }

        yield break;
    }

    /// <summary>
    /// Camp units regenerate even in a besieged city. Garrison regeneration, the city refresh and
    /// garrison cleanup after an encounter run only when the city is not besieged.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UnitHealthPerTurnGain(string context, string name)
    {
        DepartmentOfDefense defense = this.Empire.GetAgency<DepartmentOfDefense>();
        for (int i = 0; i < this.cities.Count; i++)
        {
            float regenModifier = this.cities[i].GetPropertyValue(SimulationProperties.InGarrisonRegenModifier);
            // The rebuilt pacified village count is floored, so a property value of 2.7 counts as
            // 2.
            int pacifiedVillageCount = UnityEngine.Mathf.FloorToInt(this.cities[i].GetPropertyValue(SimulationProperties.NumberOfRebuildPacifiedVillage));
            if (this.cities[i].Camp != null)
            {
                foreach (Unit unit in this.cities[i].Camp.Units)
                {
                    DepartmentOfDefense.RegenUnit(unit, regenModifier, pacifiedVillageCount);
                }
                this.cities[i].Camp.Refresh(false);
            }
            if (this.cities[i].BesiegingEmpire != null)
            {
                continue;
            }
            foreach (Unit unit in this.cities[i].Units)
            {
                DepartmentOfDefense.RegenUnit(unit, regenModifier, pacifiedVillageCount);
            }
            this.cities[i].Refresh(false);
            defense.CleanGarrisonAfterEncounter(this.cities[i]);
        }

        yield break;
    }

    #endregion
}
