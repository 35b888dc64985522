/*
 * Handles one empire's share of minor-faction assimilation, fortress occupation and population
 * assignment. Occupied fortresses are kept in a list sorted by GUID, alongside a list of the ocean
 * regions that hold at least one of them, and both are exposed through cached read-only wrappers.
 * SwapFortressOccupant is the main path: it removes the fortress from the previous owner's
 * department and production, reassigns occupant and facilities, registers it with the new owner
 * through AddFortress and AttachFortress, then updates descriptors, exploration, events and
 * visibility. Assimilation keeps a list of factions plus a per-trait reference count, and
 * UnbindMinorEmpireToCity can undo it once no pacified or converted village keeps the faction. The
 * visibility handler sets per-empire encounter bits on minor and naval empires, and population
 * orders pass a validating preprocessor before the processor writes the values.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

#endregion

public partial class DepartmentOfTheInterior : Agency, IXmlSerializable {
    #region Properties

    public ReadOnlyCollection<Fortress> OccupiedFortresses {
        get {
            // The wrapper is built once on first access and then reused; because it wraps the
            // list, later inserts and removals made by AddFortress and RemoveFortress show through
            // it.
            if (readOnlyOccupiedFortresses == null)
            {
                readOnlyOccupiedFortresses = occupiedFortresses.AsReadOnly();
            }
            return readOnlyOccupiedFortresses;
        }
    }

    public ReadOnlyCollection<Region> OccupiedRegions {
        get {
            if (readOnlyOccupiedRegions == null)
            {
                // The region list is filled by AttachFortress and trimmed by RemoveFortress, so it
                // holds each ocean region in which this empire occupies at least one fortress,
                // without duplicates.
                readOnlyOccupiedRegions = occupiedOceanRegions.AsReadOnly();
            }
            return readOnlyOccupiedRegions;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the occupied oceanic regions that belong to the empire.
    /// </summary>
    public IEnumerable<Region> GetOwnedNavalRegion() {
        // Being an iterator, the filter runs lazily on each enumeration and yields only the
        // occupied ocean regions whose BelongToEmpire check passes for this empire.
        for (int index = 0; index < this.occupiedOceanRegions.Count; index++) {
            if (this.occupiedOceanRegions[index].BelongToEmpire(base.Empire as Empire) == false) {
                continue;;
            }
            yield return this.occupiedOceanRegions[index];
        }
    }

	public void UnbindMinorEmpireToCity(City city, MinorEmpire minorEmpire)
	{
		// nothing to do without a minor empire
		if (minorEmpire == null)
		{
			return;
		}
		
		// to know if the city shouldn't be bound to the minor empire
		int pacifiedVillagesCount = 0;
		int convertedVillagesCount = 0;
		
		// count the number of pacified village bound to the city ; also unbind-it
		BarbarianCouncil minorEmpireCouncil = minorEmpire.GetAgency<BarbarianCouncil>();
		// Every village of the minor empire is visited, not only those near the city: pacified
		// ones are detached wherever they are, converted ones only when they lie in the city's own
		// region.
		for (int i = 0; i < minorEmpireCouncil.Villages.Count; i++)
		{
			Village village = minorEmpireCouncil.Villages[i];
			
			if (village == null)
            {
                continue;
            }
			
			// A pacified village is unbound from the city and loses its empire link, so it no
			// longer counts as part of this empire's holdings.
			if (village.HasBeenPacified)
			{
				pacifiedVillagesCount++;
				city.RemoveChild(village.PointOfInterest);
				village.PointOfInterest.Empire = null;
			}
			else if (village.HasBeenConverted && village.Converter.Index != base.Empire.Index)
            {
                // A village converted by another empire is detached only when it sits in the same
                // region as the city; the null check on the region prevents a failure when the
                // city position maps to no region.
                Region ownerRegion = WorldPositionningService.GetRegion(city.WorldPosition);
                if (ownerRegion != null && village.PointOfInterest.Region.Index == ownerRegion.Index)
                {
                    convertedVillagesCount++;
                    city.RemoveChild(village.PointOfInterest);
                }
            }
		}
		
		// remove descriptor on this city
		SimulationDescriptor cityPacificationDescriptor = SimulationDescriptorDatabase.GetValue((StaticString)minorEmpire.MinorFaction.CityPacificationDescriptor);
		// The pacification descriptor is looked up by the faction's configured name, and a missing
		// entry simply skips the removal.
		if (cityPacificationDescriptor != null)
		{
			city.RemoveDescriptor(cityPacificationDescriptor);
		}

        // unbind faction trait if there is no more pacified castle / previously converted
        if (IsAssimilated(minorEmpire.MinorFaction))
        {
            // Set to 1 at most, because the loop breaks at the first converted village of this
            // empire whose minor empire has the same faction name.
            int isConvertedByUser = 0;
            MajorEmpire majorEmpire = base.Empire as MajorEmpire;
            if (majorEmpire != null && majorEmpire.ConvertedVillages != null)
            {
                for (int i = 0; i < majorEmpire.ConvertedVillages.Count; i++)
                {
                    if (majorEmpire.ConvertedVillages[i].MinorEmpire.Faction.Name == minorEmpire.MinorFaction.Name)
                    {
                        isConvertedByUser++;
                        break;
                    }
                }
            }

            // Also capped at 1 by the break; together with the converted flag it decides whether
            // the faction must stay assimilated.
            int newPacifiedVillages = 0;
            foreach (var cr in this.cities)
            {
                // Every city must have a region with a minor empire, otherwise the faction name
                // comparison below would fail.
                Diagnostics.Assert(cr.Region != null);
                Diagnostics.Assert(cr.Region.MinorEmpire != null);
                
                // skip the city being unbound
                if (cr == city)
                {
                    continue;
                }

                if (cr.Region.MinorEmpire.Faction.Name == minorEmpire.MinorFaction.Name)
                {
                    // if we have at least 1 pacified village within a castle from this faction, keep faction assimilated
                    BarbarianCouncil barbarianCouncil = cr.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
                    if (barbarianCouncil.HasAtLeastOneVillagePacified)
                    {
                        newPacifiedVillages++;
                        break;
                    }
                }
            }

            // Example: the unbound city was the only one holding a pacified village of this
            // faction and the empire converted none of its villages, so 0 + 0 <= 0 and the faction
            // is deassimilated and EventAssimilationLost is sent.
            if (newPacifiedVillages + isConvertedByUser <= 0)
            {
                DeassimilateFaction(minorEmpire.MinorFaction);
                EventAssimilationLost eventAssimilationLost = new EventAssimilationLost(base.Empire, minorEmpire.MinorFaction);
                EventService.Notify(eventAssimilationLost);
            }
        }
	}

    private void AssimilateMinorFaction(StaticString minorFactionName)
    {
        // A name missing from the faction database is only logged; nothing is assimilated.
        if (!FactionDatabase.ContainsKey(minorFactionName))
        {
            Diagnostics.Log("Cannot find the minor faction in the database (name: '{0}').", minorFactionName);
            return;
        }

        // The cast yields null when the entry is not a MinorFaction, which the overload below
        // reports as an error.
        MinorFaction minorFaction = FactionDatabase.GetValue(minorFactionName) as MinorFaction;
        AssimilateMinorFaction(minorFaction);
    }

    private void AssimilateMinorFaction(MinorFaction minorFaction)
    {
        if (minorFaction == null)
        {
            Diagnostics.LogError("Cannot assimilate the minor faction because it is null (trying to assimilate a non-minor faction?).");
            return;
        }

        // Factions are compared by name, so a second assimilation of the same faction is refused
        // before any trait counts change.
        if (assimilatedFactions.Exists(match => match.Name == minorFaction.Name))
        {
            Diagnostics.Log("Cannot assimilate the same faction twice (name: '{0}').", minorFaction.Name);
            return;
        }

        // The order matters: the faction is listed first, then its affinity and traits are applied
        // with descriptors, and only then are listeners told of the change.
        assimilatedFactions.Add(minorFaction);
        AssimilateMinorFactionEmpires(minorFaction);
        AssimilateMinorFactionTraits(minorFaction, true);
        OnAssimilatedFactionsCollectionChanged(minorFaction, CollectionChangeAction.Add);
        Diagnostics.Log("Minor faction (name: '{0}') has been assimilated by empire {1}.", minorFaction.Name, base.Empire.Index);
    }

    private void AssimilateMinorFactionEmpires(Faction faction)
    {
        // The early return relies on the shared simulation object carrying the affinity as a tag
        // once it is present, so factions sharing an affinity add nothing more.
        if (assimilatedFactionSimulationObject.Tags.Contains((StaticString)faction.Affinity))
        {
            return;
        }

        // The shared object is attached under the empire's simulation object only once, so its
        // descriptors feed the empire's simulation.
        if (assimilatedFactionSimulationObject.Parent != base.Empire.SimulationObject)
        {
            base.Empire.SimulationObject.AddChild(assimilatedFactionSimulationObject);
        }

        SimulationDescriptor affinityDescriptor;
        if (SimulationDescriptorDatabase.TryGetValue((StaticString)faction.Affinity, out affinityDescriptor))
        {
            assimilatedFactionSimulationObject.AddDescriptor(affinityDescriptor);
        }
    }

    private void AssimilateMinorFactionTraits(MinorFaction minorFaction, bool applyFactionTraitsDescriptors = false)
    {
        if (minorFaction == null)
        {
            Diagnostics.LogError("Cannot assimilate faction because it is null (trying to assimilate a non-minor faction?).");
            return;
        }

        if (minorFaction.AssimilationTraits == null)
        {
            Diagnostics.LogWarning("Faction (name: '{0}') has no faction traits to assimilate.", minorFaction.Name);
            return;
        }

        // The traits are copied into an array first, so the loop runs over a fixed snapshot of
        // them.
        foreach (FactionTrait factionTrait in FactionTrait.EnumerableTraits(minorFaction.AssimilationTraits).ToArray())
        {
            if (factionTrait == null)
            {
                continue;
            }

            // The count starts at 0 on the first reference and only grows on later ones, so it
            // holds the number of extra references. Example: two factions sharing a trait give it
            // 0 after the first assimilation and 1 after the second, and its descriptors are added
            // only the first time.
            if (!factionTraitReferenceCount.ContainsKey(factionTrait))
            {
                factionTraitReferenceCount.Add(factionTrait, 0);
                if (applyFactionTraitsDescriptors && factionTrait.SimulationDescriptorReferences != null)
                {
                    for (int index = 0; index < factionTrait.SimulationDescriptorReferences.Length; index++)
                    {
                        SimulationDescriptor descriptor;
                        if (SimulationDescriptorDatabase.TryGetValue((StaticString)factionTrait.SimulationDescriptorReferences[index], out descriptor))
                        {
                            // Descriptors are applied to the empire only on the first reference
                            // and only when the caller asks for it, as AssimilateMinorFaction does
                            // by passing true.
                            base.Empire.AddDescriptor(descriptor, false);
                        }
                        else
                        {
                            Diagnostics.LogWarning("Fail to find the descriptor for descriptor reference {1} on the trait {0}.", factionTrait.Name, factionTrait.SimulationDescriptorReferences[index]);
                        }
                    }
                }
            }
            else
            {
                factionTraitReferenceCount[factionTrait]++;
            }
        }
    }

    private void OnAssimilatedFactionsCollectionChanged(Faction faction, CollectionChangeAction action)
    {
        // The event is raised only when there are subscribers, which avoids a null delegate call.
        if (AssimilatedFactionsCollectionChanged != null)
        {
            AssimilatedFactionsCollectionChanged(this, new CollectionChangeEventArgs(action, faction));
        }
    }

    private void VisibilityService_VisibilityRefreshed(object sender, VisibilityRefreshedEventArgs args)
    {
        // Refreshes for other empires are ignored; this department only records what its own
        // empire can see.
        if (args.Empire != base.Empire)
        {
            return;
        }

        Game game = GameService.Game as Game;
        Empire empire = base.Empire as Empire;
        for (int empireIndex = 0; empireIndex < game.Empires.Length; empireIndex++)
        {
            // Minor factions are encountered when one of their villages becomes visible.
            MinorEmpire minorEmpire = game.Empires[empireIndex] as MinorEmpire;
            // AlreadyEncounteredEmpires is a bit mask with one flag per empire. Example: if this
            // empire's Bits is 4 and the mask is 5, then 5 & 4 = 4 and the minor empire is skipped
            // as already encountered.
            if (minorEmpire != null && (minorEmpire.AlreadyEncounteredEmpires & base.Empire.Bits) == 0)
            {
                // When another minor empire of the same faction was already discovered, the bit is
                // set without a new discovery event, so each faction is announced once per empire.
                for (int factionIndex = 0; factionIndex < encounteredMinorFaction.Count; factionIndex++)
                {
                    if (encounteredMinorFaction[factionIndex] == minorEmpire.MinorFaction.Name)
                    {
                        minorEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
                        break;
                    }
                }

                if ((minorEmpire.AlreadyEncounteredEmpires & base.Empire.Bits) == 0)
                {
                    BarbarianCouncil barbarianCouncil = game.Empires[empireIndex].GetAgency<BarbarianCouncil>();
                    if (barbarianCouncil != null)
                    {
                        for (int villageIndex = 0; villageIndex < barbarianCouncil.Villages.Count; villageIndex++)
                        {
                            // The first visible village sets the bit, records the faction name and
                            // sends one discovery event at that village's position.
                            if (VisibilityService.IsWorldPositionVisibleFor(barbarianCouncil.Villages[villageIndex].WorldPosition, empire))
                            {
                                minorEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
                                encounteredMinorFaction.Add(minorEmpire.MinorFaction.Name);
                                EventService.Notify(new EventMinorFactionDiscovery(base.Empire, minorEmpire.MinorFaction, barbarianCouncil.Villages[villageIndex].WorldPosition));
                                break;
                            }
                        }
                    }
                }
            }

            // Naval factions are encountered when one of their free fortresses or armies becomes visible.
            NavalEmpire navalEmpire = game.Empires[empireIndex] as NavalEmpire;
            if (navalEmpire != null && (navalEmpire.AlreadyEncounteredEmpires & base.Empire.Bits) == 0)
            {
                bool encountered = false;
                PirateCouncil pirateCouncil = game.Empires[empireIndex].GetAgency<PirateCouncil>();
                if (pirateCouncil != null)
                {
                    for (int fortressIndex = 0; fortressIndex < pirateCouncil.Fortresses.Count; fortressIndex++)
                    {
                        // Fortresses held by an occupant are skipped; only free fortresses can
                        // reveal the naval faction.
                        if (pirateCouncil.Fortresses[fortressIndex].Occupant != null)
                        {
                            continue;
                        }

                        if (VisibilityService.IsWorldPositionVisibleFor(pirateCouncil.Fortresses[fortressIndex].WorldPosition, empire))
                        {
                            encountered = true;
                            navalEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
                            EventService.Notify(new EventFomoriansEncountered(base.Empire, navalEmpire.Faction, pirateCouncil.Fortresses[fortressIndex].WorldPosition));
                            break;
                        }
                    }
                }

                DepartmentOfDefense departmentOfDefense = game.Empires[empireIndex].GetAgency<DepartmentOfDefense>();
                // Armies are checked only when no free fortress was visible, so at most one
                // encounter event is sent per refresh.
                if (departmentOfDefense != null && !encountered)
                {
                    for (int armyIndex = 0; armyIndex < departmentOfDefense.Armies.Count; armyIndex++)
                    {
                        if (VisibilityService.IsWorldPositionVisibleFor(departmentOfDefense.Armies[armyIndex].WorldPosition, empire))
                        {
                            navalEmpire.AlreadyEncounteredEmpires |= base.Empire.Bits;
                            EventService.Notify(new EventFomoriansEncountered(base.Empire, navalEmpire.Faction, departmentOfDefense.Armies[armyIndex].WorldPosition));
                            break;
                        }
                    }
                }
            }
        }
    }

    public void AddFortress(Fortress fortress)
    {
        // A fortress still bound to another empire is refused; SwapFortressOccupant first removes
        // it from the previous department to avoid this.
        if (fortress.Empire != null && fortress.Empire != base.Empire)
        {
            Diagnostics.LogError("The department of the interior was asked to add a fortress (guid: {0}, empire: {1}) but it is still bound to another empire.", fortress.GUID, fortress.Empire.Name);
            return;
        }

        // The list is kept sorted by GUID so lookups can use binary search; a non-negative result
        // means the fortress is already held.
        int index = ListExtension.BinarySearch(occupiedFortresses, (Fortress match) => match.GUID.CompareTo(fortress.GUID));
        if (index >= 0)
        {
            Diagnostics.LogWarning("The department of the interior was asked to add a fortress (guid: {0}) but it is already present in its list of fortresses.", fortress.GUID);
            return;
        }

        // Insert at ~index treats a negative result as the complement of the insertion point.
        // Example: searching 8 in GUIDs [3, 7, 9] gives -3, and ~(-3) = 2 places it between 7 and
        // 9, keeping the order.
        occupiedFortresses.Insert(~index, fortress);
        AttachFortress(fortress);
    }

    public void UnoccupyFortresses()
    {
        // The loop runs backwards because each swap goes through RemoveFortress on this list, and
        // removing from the end keeps the remaining indexes valid.
        for (int index = OccupiedFortresses.Count - 1; index >= 0; index--)
        {
            Fortress fortress = OccupiedFortresses[index];
            if (fortress == null || fortress.NavalEmpire == null)
            {
                continue;
            }

            // Each fortress is handed back to its naval empire; ones without a naval empire stay
            // occupied.
            SwapFortressOccupant(fortress, fortress.NavalEmpire);
        }
    }

    public void SwapFortressOccupant(Fortress fortress, Empire newOccupyingEmpire, params object[] parameters)
    {
        // A plain swap is not treated as an exchange, so no trade event is sent.
        SwapFortressOccupant(fortress, newOccupyingEmpire, false, parameters);
    }

    public void SwapFortressOccupant(Fortress fortress, Empire newOccupyingEmpire, bool hasBeenExchanged, params object[] parameters)
    {
        Empire previousEmpire = fortress.Empire;
        DepartmentOfTheInterior previousDepartmentOfTheInterior = previousEmpire.GetAgency<DepartmentOfTheInterior>();
        PirateCouncil pirateCouncil = null;
        if (previousDepartmentOfTheInterior != null)
        {
            // The fortress leaves the previous department first, so its occupied list, region
            // bonuses and simulation parenting are cleared before the new owner takes it.
            previousDepartmentOfTheInterior.RemoveFortress(fortress, true);
        }

        IEventService eventService;
        DepartmentOfIndustry previousDepartmentOfIndustry = previousEmpire.GetAgency<DepartmentOfIndustry>();
        if (previousDepartmentOfIndustry != null)
        {
            previousDepartmentOfIndustry.RemoveQueueFrom<Fortress>(fortress);
        }

        // Units are cleared and the occupant set from a MajorEmpire cast, so a naval or null new
        // owner leaves the fortress without an occupant.
        fortress.ClearFortressUnits();
        fortress.Occupant = newOccupyingEmpire as MajorEmpire;
        fortress.PointOfInterest.Empire = newOccupyingEmpire as MajorEmpire;
        if (fortress.Facilities != null)
        {
            for (int index = 0; index < fortress.Facilities.Count; index++)
            {
                if (fortress.Facilities[index] == null)
                {
                    continue;
                }

                // Facilities follow the same cast, so they become unowned when the fortress
                // returns to a naval empire.
                fortress.Facilities[index].Empire = newOccupyingEmpire as MajorEmpire;
            }
        }

        if (newOccupyingEmpire != null)
        {
            DepartmentOfIndustry departmentOfIndustry = newOccupyingEmpire.GetAgency<DepartmentOfIndustry>();
            if (departmentOfIndustry != null)
            {
                departmentOfIndustry.AddQueueTo<Fortress>(fortress);
            }

            DepartmentOfTheInterior departmentOfTheInterior = newOccupyingEmpire.GetAgency<DepartmentOfTheInterior>();
            if (departmentOfTheInterior != null)
            {
                // AddFortress rejects the fortress if it is still bound to another empire, which
                // the earlier removal is meant to prevent.
                departmentOfTheInterior.AddFortress(fortress);
                pirateCouncil = fortress.NavalEmpire.GetAgency<PirateCouncil>();
                if (pirateCouncil != null)
                {
                    // When this department's occupied count equals the pirate council's total,
                    // every fortress of that naval empire is held and EventFortressesAllOwned is
                    // sent for this empire.
                    if (occupiedFortresses.Count == pirateCouncil.Fortresses.Count)
                    {
                        EventFortressesAllOwned eventFortressesAllOwned = new EventFortressesAllOwned(base.Empire);
                        eventService = Services.GetService<IEventService>();
                        if (eventService != null)
                        {
                            eventService.Notify(eventFortressesAllOwned);
                        }
                    }

                    pirateCouncil.UpdateUniqueFacilitiesOwned(fortress);
                }
            }
            else if (newOccupyingEmpire is NavalEmpire)
            {
                // A naval empire has no department of its own here, so the fortress is parented to
                // it directly.
                newOccupyingEmpire.AddChild(fortress);
            }
        }

        // Keep the occupied citadel descriptor in line with the occupation state.
        if (fortress.IsOccupied)
        {
            // The tag check prevents adding the occupied citadel descriptor twice; the else branch
            // removes it only when present, so the descriptor always matches the occupation state.
            if (!fortress.PointOfInterest.SimulationObject.Tags.Contains(OccupiedCitadel))
            {
                IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor occupiedCitadelDescriptor = descriptorDatabase.GetValue(OccupiedCitadel);
                if (occupiedCitadelDescriptor != null)
                {
                    fortress.PointOfInterest.AddDescriptor(occupiedCitadelDescriptor, false);
                }
            }
        }
        else if (fortress.PointOfInterest.SimulationObject.Tags.Contains(OccupiedCitadel))
        {
            IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            SimulationDescriptor occupiedCitadelDescriptor = descriptorDatabase.GetValue(OccupiedCitadel);
            if (occupiedCitadelDescriptor != null)
            {
                fortress.PointOfInterest.RemoveDescriptor(occupiedCitadelDescriptor);
            }
        }

        if (fortress.Region != null && fortress.Region.NavalEmpire != null)
        {
            pirateCouncil = fortress.Region.NavalEmpire.GetAgency<PirateCouncil>();
            List<Fortress> regionFortresses = null;
            if (pirateCouncil != null)
            {
                regionFortresses = pirateCouncil.GetRegionFortresses(fortress.Region);
                // The other fortresses of the same region become explored for this empire,
                // skipping the swapped one by GUID.
                for (int index = 0; index < regionFortresses.Count; index++)
                {
                    if (fortress.GUID == regionFortresses[index].GUID)
                    {
                        continue;
                    }

                    VisibilityService.SetWorldPositionAsExplored(regionFortresses[index].WorldPosition, base.Empire as Empire, 0);
                }
            }

            // When this empire controls the region, the region bonus descriptor is added to every
            // fortress there, including the swapped one, and each is refreshed; RemoveFortress
            // takes it away again.
            if (fortress.Region.BelongToEmpire(base.Empire as MajorEmpire))
            {
                if (regionFortresses != null)
                {
                    IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
                    SimulationDescriptor bonusesDescriptor = descriptorDatabase.GetValue(FortressBonusesOnRegionControlled);
                    if (bonusesDescriptor != null)
                    {
                        for (int index = 0; index < regionFortresses.Count; index++)
                        {
                            regionFortresses[index].AddDescriptor(bonusesDescriptor, false);
                            regionFortresses[index].Refresh(false);
                        }
                    }
                }

                // The property works as a one-time flag: only the first controlled ocean region
                // raises it to 1 and sends the first-control event.
                if (base.Empire.SimulationObject.GetPropertyValue((StaticString)"OceanRegionControlledCount") < 1f)
                {
                    base.Empire.SimulationObject.SetPropertyBaseValue((StaticString)"OceanRegionControlledCount", 1f);
                    EventService.Notify(new EventFirstOceanicRegionControlled(base.Empire, fortress.Region, fortress.WorldPosition));
                }

                if (hasBeenExchanged)
                {
                    EventService.Notify(new EventOceanControlWithTrade(base.Empire));
                }

                string factionName = (base.Empire as MajorEmpire).Faction.Name.ToString().ToUpperInvariant();
                // The faction name is upper-cased before comparison, and the hub event needs at
                // least four distinct owned land regions bordering the fortress region.
                if (factionName == "FACTIONSEADEMONS" && BorderingRegionsCount(fortress.Region, true, true) >= 4)
                {
                    EventService.Notify(new EventSeaDemonsOceanicHub(base.Empire));
                }
            }
        }

        // Visibility is notified both before and after the fortress refresh so both empires
        // recompute what they see with the old and new state.
        VisibilityService.NotifyVisibilityHasChanged(base.Empire as Empire);
        VisibilityService.NotifyVisibilityHasChanged(newOccupyingEmpire);
        eventService = Services.GetService<IEventService>();
        if (eventService != null)
        {
            EventFortressOccupantSwapped eventFortressOccupantSwapped = new EventFortressOccupantSwapped(fortress.Empire, fortress, newOccupyingEmpire, previousEmpire, parameters);
            eventService.Notify(eventFortressOccupantSwapped);
        }

        fortress.Refresh(false);
        fortress.NotifyOccupantChange();
        VisibilityService.NotifyVisibilityHasChanged(base.Empire as Empire);
        VisibilityService.NotifyVisibilityHasChanged(newOccupyingEmpire);
        // pirateCouncil holds the last council looked up above, the region's naval empire when the
        // region has one, and its facility malus is updated once the swap is complete.
        if (pirateCouncil != null)
        {
            pirateCouncil.UpdateFacilitiesMalus();
        }
    }

    public bool OwnTheUniqueFacility(StaticString facilityName)
    {
        // Returns true at the first facility of any occupied fortress tagged with the name; an
        // empty fortress list gives false.
        for (int fortressIndex = 0; fortressIndex < occupiedFortresses.Count; fortressIndex++)
        {
            Fortress fortress = occupiedFortresses[fortressIndex];
            for (int facilityIndex = 0; facilityIndex < fortress.Facilities.Count; facilityIndex++)
            {
                if (fortress.Facilities[facilityIndex].SimulationObject.Tags.Contains(facilityName))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void AttachFortress(Fortress fortress)
    {
        // The fortress joins the empire's simulation tree and the empire is refreshed before
        // listeners are told, so handlers see updated values.
        base.Empire.AddChild(fortress);
        base.Empire.Refresh(false);
        OnOccupiedFortressCollectionChanged(fortress, CollectionChangeAction.Add);
        for (int index = 0; index < fortress.Facilities.Count; index++)
        {
            fortress.Facilities[index].Empire = base.Empire as Empire;
        }

        // The region is added only once however many fortresses it holds; RemoveFortress drops it
        // when the last one leaves.
        if (!occupiedOceanRegions.Contains(fortress.Region))
        {
            occupiedOceanRegions.Add(fortress.Region);
        }
    }

    public int BorderingRegionsCount(Region centralRegion, bool onlyLandRegions = true, bool onlyOwnedRegions = true)
    {
        int count = 0;
        // Regions met through several borders are counted once. Example: borders leading to A, B
        // and A again, all land and owned, give a count of 2.
        List<Region> countedRegions = new List<Region>();
        Diagnostics.Assert(WorldPositionningService != null);
        for (int index = 0; index < centralRegion.Borders.Length; index++)
        {
            int neighbourRegionIndex = centralRegion.Borders[index].NeighbourRegionIndex;
            Region neighbourRegion = WorldPositionningService.GetRegion(neighbourRegionIndex);
            if (neighbourRegion == null)
            {
                continue;
            }

            // With the default flags only land regions owned by this empire count; passing false
            // for both counts every distinct neighbour that resolves to a region.
            if (onlyLandRegions && !neighbourRegion.IsLand)
            {
                continue;
            }

            if (onlyOwnedRegions && neighbourRegion.Owner != base.Empire)
            {
                continue;
            }

            if (countedRegions.Contains(neighbourRegion))
            {
                continue;
            }

            count++;
            countedRegions.Add(neighbourRegion);
        }

        return count;
    }

    private void RemoveFortress(Fortress fortress, bool swapping)
    {
        if (fortress.Empire != null && fortress.Empire != base.Empire)
        {
            Diagnostics.LogError("The department of the interior was asked to remove a fortress (guid: {0}, empire: {1}) but it is still bound to another empire.", fortress.GUID, fortress.Empire.Name);
            return;
        }

        if (fortress.Region != null && fortress.Region.NavalEmpire != null)
        {
            PirateCouncil pirateCouncil = fortress.Region.NavalEmpire.GetAgency<PirateCouncil>();
            if (pirateCouncil != null)
            {
                List<Fortress> regionFortresses = pirateCouncil.GetRegionFortresses(fortress.Region);
                // The region bonus descriptors are taken off while the fortress is still listed
                // and the region still belongs to this empire, undoing what SwapFortressOccupant
                // added.
                if (fortress.Region.BelongToEmpire(base.Empire as MajorEmpire) && regionFortresses != null)
                {
                    IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
                    SimulationDescriptor bonusesDescriptor = descriptorDatabase.GetValue(FortressBonusesOnRegionControlled);
                    if (bonusesDescriptor != null)
                    {
                        for (int index = 0; index < regionFortresses.Count; index++)
                        {
                            regionFortresses[index].RemoveDescriptor(bonusesDescriptor);
                        }
                    }
                }
            }
        }

        // The same GUID binary search as in AddFortress finds the entry; a missing fortress is
        // only logged.
        int fortressIndex = ListExtension.BinarySearch(occupiedFortresses, (Fortress match) => match.GUID.CompareTo(fortress.GUID));
        if (fortressIndex < 0)
        {
            Diagnostics.LogWarning("The department of the interior was asked to remove a fortress (guid: {0}) but it is not present in its list of fortresses.", fortress.GUID);
            return;
        }

        occupiedFortresses.RemoveAt(fortressIndex);
        base.Empire.RemoveChild(fortress);
        // The empire is refreshed after the fortress leaves its simulation tree, before listeners
        // hear of the removal.
        base.Empire.Refresh(true);
        OnOccupiedFortressCollectionChanged(fortress, CollectionChangeAction.Remove);
        // The region stays listed while any other occupied fortress lies in it.
        if (!occupiedFortresses.Exists(match => match.Region == fortress.Region))
        {
            occupiedOceanRegions.Remove(fortress.Region);
        }
    }

    private void OnOccupiedFortressCollectionChanged(Fortress fortress, CollectionChangeAction action)
    {
        if (OccupiedFortressesCollectionChanged != null)
        {
            // Raised only when there are subscribers.
            OccupiedFortressesCollectionChanged(this, new CollectionChangeEventArgs(action, fortress));
        }
    }

    /// <summary>
    /// Validates an assign-population order before processing: the target must resolve to a City,
    /// every value must be finite and non-negative, and PopulationNames must be at least as long as
    /// PopulationValues. The ordered values must add up to the city's current total for the same
    /// population properties, so population can only be moved, not created. Example: slots holding
    /// 3 and 2 accept [4, 1] but reject [4, 2]. The float.Epsilon tolerance makes this an almost
    /// exact match.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "This method is an order processor and will be called by the order queue service.")]
    private bool AssignPopulationPreprocessor(OrderAssignPopulation order)
    {
        IGameEntity city;
        if (GameEntityRepositoryService.TryGetValue(order.CityGuid, out city) == false)
        {
            // City miss-guid
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not valid.");
            return false;
        }

        // The target game entity must be a city.
        if ((city is City) == false)
        {
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not a City.");
            return false;
        }

        City targetCity = city as City;

        // Check amount
        float referenceAmount = 0.0f;
        float orderAmount = 0.0f;
        for (int popIndex = 0; popIndex < order.PopulationValues.Length; popIndex++)
        {
            if (float.IsNaN(order.PopulationValues[popIndex]) || float.IsInfinity(order.PopulationValues[popIndex]))
            {
                Diagnostics.LogError("Order preprocessing failed because the {0} population value is NaN.", popIndex, order.PopulationValues[popIndex]);
                return false;
            }

            // Negative values are refused without a log entry.
            if (order.PopulationValues[popIndex] < 0.0f)
            {
                return false;
            }

            referenceAmount += targetCity.GetPropertyValue(order.PopulationNames[popIndex]);
            orderAmount += order.PopulationValues[popIndex];
        }

        if (Math.Abs(referenceAmount - orderAmount) > float.Epsilon)
        {
            // this code it to prevent cheat, we should never get here
            return false;
        }

        return true;
    }
    /// <summary>
    /// Applies a validated order as an iterator that finishes in a single step; it repeats the GUID
    /// and type checks, since the entity could have changed between preprocessing and processing.
    /// </summary>
    private IEnumerator AssignPopulationProcessor(OrderAssignPopulation order)
    {
        // Process order
        if (order.CityGuid == GameEntityGUID.Zero)
        {
            Diagnostics.LogError("Skipping city extension process because the game entity guid is null.");
            yield break;
        }

        IGameEntity gameEntity = null;
        if (GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) == false)
        {
            // City miss-guid
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not valid.");
            yield break;
        }

        // The target game entity must be a city.
        if ((gameEntity is City) == false)
        {
            Diagnostics.LogError("Order preprocessing failed because the target game entity is not a City.");
            yield break;
        }

        // Assign pop
        City city = gameEntity as City;
        for(int index = 0; index < order.PopulationValues.Length; index++)
        {
            // The assert relies on the preprocessor having refused negative values already.
            Diagnostics.Assert(order.PopulationValues[index] >= 0.0f);
            city.SetPropertyBaseValue(order.PopulationNames[index], order.PopulationValues[index]);
        }
        // The city is refreshed once, after all base values are set, so derived values are
        // recomputed from the complete new split.
        city.Refresh(false);

        // Notify about the population repartition.
        if(PopulationRepartitionChanged != null)
        {
            // Listeners get the city only after the refresh, so they read the updated values.
            PopulationRepartitionChanged(this, new PopulationRepartitionEventArgs(city));
        }
        yield break;
    }
    #endregion
}
