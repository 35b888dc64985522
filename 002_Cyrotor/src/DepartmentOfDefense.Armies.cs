/*
 * Tracks an empire's armies and their units: it looks them up, creates, wounds, heals, names,
 * releases and removes them, and registers the unit designs they are built from. Lookups rely on
 * the armies list staying sorted by GUID, because every army lookup here uses a binary search.
 * Creation goes from unit descriptors to designs to units, then into a new army that AddArmy
 * registers. Removal tears down pillage, aspiration, device dismantling, hero assignment, sieges
 * and events in a fixed order. Designs get model ids from the shared
 * nextAvailableUnitDesignModelId counter, which every registration path increments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml.Serialization;

// Each OrderProcessor attribute pairs an order type with the order name this agency answers to.
[Diagnostics.Tag("UnitTests")]
[OrderProcessor(typeof(OrderWoundUnit), "WoundUnit")]
[OrderProcessor(typeof(OrderUpdateMilitia), "UpdateMilitia")]
[OrderProcessor(typeof(OrderUpdateArmyObjective), "UpdateArmyObjective")]
[OrderProcessor(typeof(OrderTransferUnits), "TransferUnits")]
[OrderProcessor(typeof(OrderTransferSolitaryUnitToNewArmy), "TransferSolitaryUnitToNewArmy")]
[OrderProcessor(typeof(OrderCreateMilitiaUnits), "CreateMilitiaUnits")]
[OrderProcessor(typeof(OrderCreateUndeadUnits), "CreateUndeadUnits")]
[OrderProcessor(typeof(OrderCreateUnitDesign), "CreateUnitDesign")]
[OrderProcessor(typeof(OrderAttackCity), "AttackCity")]
[OrderProcessor(typeof(OrderDestroyMilitiaUnits), "DestroyMilitiaUnits")]
[OrderProcessor(typeof(OrderDisbandArmy), "DisbandArmy")]
[OrderProcessor(typeof(OrderDisbandProducedUnits), "DisbandProducedUnits")]
[OrderProcessor(typeof(OrderDisbandUnits), "DisbandUnits")]
[OrderProcessor(typeof(OrderDismantleDeviceSucceed), "DismantleDeviceSucceed")]
[OrderProcessor(typeof(OrderEditHeroUnitDesign), "EditHeroUnitDesign")]
[OrderProcessor(typeof(OrderTransferSeafaringUnitToNewArmy), "TransferSeafaringUnitToNewArmy")]
[OrderProcessor(typeof(OrderEditUnitDesign), "EditUnitDesign")]
[OrderProcessor(typeof(OrderEnablePortableForgeOnArmy), "EnablePortableForgeOnArmy")]
[OrderProcessor(typeof(OrderFortifyCityDefensesThroughArmy), "FortifyCityDefensesThroughArmy")]
[OrderProcessor(typeof(OrderHealUnits), "HealUnits")]
[OrderProcessor(typeof(OrderHealUnitsThroughArmy), "HealUnitsThroughArmy")]
[OrderProcessor(typeof(OrderLockTarget), "LockTarget")]
[OrderProcessor(typeof(OrderPillageSucceed), "PillageSucceed")]
[OrderProcessor(typeof(OrderRemoveUnitDesign), "RemoveUnitDesign")]
[OrderProcessor(typeof(OrderRetrofitUnit), "RetrofitUnit")]
[OrderProcessor(typeof(OrderDestroyArmy), "DestroyArmy")]
[OrderProcessor(typeof(OrderAttack), "Attack")]
[OrderProcessor(typeof(OrderSellUnits), "SellUnits")]
[OrderProcessor(typeof(OrderSpawnArmies), "SpawnArmies")]
[OrderProcessor(typeof(OrderSpawnArmy), "SpawnArmy")]
[OrderProcessor(typeof(OrderSpawnUnit), "SpawnUnit")]
[OrderProcessor(typeof(OrderToggleAspirate), "ToggleAspirate")]
[OrderProcessor(typeof(OrderToggleAutoExplore), "ToggleAutoExplore")]
[OrderProcessor(typeof(OrderToggleCatspaw), "ToggleCatspaw")]
[OrderProcessor(typeof(OrderToggleDismantleDevice), "ToggleDismantleDevice")]
[OrderProcessor(typeof(OrderToggleGuard), "ToggleGuard")]
[OrderProcessor(typeof(OrderToggleNavalSiege), "ToggleNavalSiege")]
[OrderProcessor(typeof(OrderTogglePillage), "TogglePillage")]
[OrderProcessor(typeof(OrderTogglePrivateers), "TogglePrivateers")]
[OrderProcessor(typeof(OrderToggleSiege), "ToggleSiege")]
[OrderProcessor(typeof(OrderTransferAcademyToNewArmy), "TransferAcademyToNewArmy")]
[OrderProcessor(typeof(OrderTransferGarrisonToNewArmy), "TransferGarrisonToNewArmy")]
public partial class DepartmentOfDefense : Cyrotor.Unity.Game.Agency, IXmlSerializable, IUnitDesignDatabase
{
    // Lets every army standing on a cell of the orbs grid map collect the orbs there; returns at
    // once when the world atlas has no such map as a byte grid.
    public void CheckArmiesOnOrb()
    {
        GridMap<byte> orbsMap = (GameService.Game as Game).World.Atlas.GetMap((string)WorldAtlas.Maps.Orbs) as GridMap<byte>;
        if (orbsMap == null)
            return;

        for (int index = 0; index < Armies.Count; index++)
        {
            // A cell value of zero means no orbs at the army's position, so the army is skipped.
            if (orbsMap.GetValue(Armies[index].WorldPosition) <= 0)
                continue;

            // The orb service is looked up again for each army with orbs; when it is missing,
            // nothing is collected and the loop moves on.
            IOrbService orbService = GameService.Game.Services.GetService<IOrbService>();
            if (orbService != null)
                orbService.CollectOrbsAtPosition(Armies[index].WorldPosition, Armies[index], base.Empire as global::Empire);
        }
    }

    // Applies the map boost check to each army of this empire, in list order.
    public void CheckArmiesOnMapBoost()
    {
        for (int index = 0; index < Armies.Count; index++)
            CheckArmyOnMapBoost(Armies[index]);
    }

    // Settles unit health after a fight. Any living unit lets fallen units with the last-stand
    // ability come back at 1 health. A lone fallen unit gets no such rescue.
    public void UpdateLifeAfterEncounter(IGarrison garrison)
    {
        if (garrison == null)
        {
            Diagnostics.LogError("UpdateLifeAfterEncounter: garrison shouldn't be null");
            return;
        }

        // The first pass refreshes every unit and only decides whether anyone survived; the second
        // pass depends on this flag.
        bool hasSurvivor = false;
        foreach (Unit unit in garrison.Units)
        {
            unit.Refresh(false);
            float health = unit.GetPropertyValue(SimulationProperties.Health);
            if (health > 0f)
                hasSurvivor = true;
        }

        // The loop runs backwards over the standard units and skips the hero, which is handled on
        // its own after the loop.
        for (int index = garrison.StandardUnits.Count - 1; index >= 0; index--)
        {
            Unit unit = garrison.StandardUnits[index];
            if (unit == null)
            {
                Diagnostics.LogError("UpdateLifeAfterEncounter: unit shouldn't be null");
                continue;
            }

            if (unit == garrison.Hero)
                continue;

            float health = unit.GetPropertyValue(SimulationProperties.Health);
            if (health <= 0f)
            {
                // Last stand works only when some other unit survived. A garrison whose units are
                // all at 0 health keeps them all at 0.
                if (hasSurvivor && unit.CheckUnitAbility(UnitAbility.ReadonlyLastStand, -1))
                    unit.SetPropertyBaseValue(SimulationProperties.Health, 1f);
            }
            else
            {
                // For a living unit, the computed health is written back as its base value.
                unit.SetPropertyBaseValue(SimulationProperties.Health, health);
            }
        }

        if (garrison.Hero != null)
        {
            float heroHealth = garrison.Hero.GetPropertyValue(SimulationProperties.Health);
            if (heroHealth <= 0f && hasSurvivor && garrison.Hero.CheckUnitAbility(UnitAbility.ReadonlyLastStand, -1))
                garrison.Hero.SetPropertyBaseValue(SimulationProperties.Health, 1f);
        }
    }

    // Builds a display name for the army from localized number, title and caption strings,
    // skipping names already used by this empire's armies. Minor, naval and lesser empires always
    // get the shared roaming-army title.
    public string GenerateArmyClientLocalizedName(Army army)
    {
        global::Empire empire = base.Empire as global::Empire;
        Diagnostics.Assert(empire != null);
        Diagnostics.Assert(empire.Faction != null);

        if (empire is MinorEmpire || empire is NavalEmpire)
            return AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");

        if (empire is LesserEmpire)
            return AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");

        List<string> existingNames = new List<string>();
        for (int index = 0; index < Armies.Count; index++)
            existingNames.Add(Armies[index].LocalizedName);

        // The colossus naming scheme applies only when the army has at least one standard unit and
        // every standard unit carries the colossus tag.
        bool isColossus = army.StandardUnits.Count > 0 && army.StandardUnits.All(unit => unit.UnitDesign.Tags.Contains(DownloadableContent9.TagColossus));

        int numberCount = isColossus ? 3 : 10;
        int titleCount = isColossus ? 3 : 10;
        string numberKey = isColossus ? "%ArmyColossusNumber" : "%ArmyNumber";
        // For colossi the title key includes the body name of the first standard unit, so a
        // mixed-body colossus army is titled after that first unit.
        string titleKey = isColossus
            ? "%ArmyColossusCaption" + (string)army.StandardUnits[0].UnitDesign.UnitBodyDefinition.Name + "_"
            : "%Faction" + (string)empire.Faction.Affinity.Name + "ArmyTitle";
        string captionKey = isColossus
            ? "%Faction" + (string)empire.Faction.Affinity.Name + "ArmyColossusTitle"
            : "%Faction" + (string)empire.Faction.Affinity.Name + "ArmyCaption";
        string format = AgeLocalizer.Instance.LocalizeString(isColossus ? "%ArmyColossusGeneratedNameFormat" : "%ArmyGeneratedNameFormat");

        // The loop tries every number/title pair once: 10 x 10 = 100 candidates normally, 3 x 3 =
        // 9 for colossi. It returns an empty string when all are taken.
        int combinations = numberCount * titleCount;
        for (int index = 0; index < combinations; index++)
        {
            int seed = (int)(ulong)army.GUID;
            // The GUID is rounded down to a multiple of the pair count and the loop index is
            // added. With GUID 1234 and 100 pairs, index 0 gives seed 1200 and index 37 gives seed
            // 1237.
            seed = seed / combinations * combinations + index;
            // The seed selects both one-based indices. Seed 1237 gives title 1237 % 10 + 1 = 8 and
            // number 1237 % 100 / 10 + 1 = 4; seed 1200 gives title 1 and number 1.
            int titleIndex = seed % titleCount + 1;
            int numberIndex = seed % combinations / titleCount + 1;

            string name = format.Replace("$Number", AgeLocalizer.Instance.LocalizeString(numberKey + numberIndex.ToString()));
            name = name.Replace("$Title", AgeLocalizer.Instance.LocalizeString(titleKey + titleIndex.ToString()));
            name = name.Replace("$Caption", AgeLocalizer.Instance.LocalizeString(captionKey));
            if (!existingNames.Contains(name))
                return name;
        }

        return string.Empty;
    }

    // Hands out the next model id for a design name only if that name exists in the unit design or
    // unit profile database. On any failure the out value stays uint.MaxValue and the counter is
    // left unchanged.
    public bool GenerateUnitDesignModelId(string unitDesignName, out uint unitDesignModelId)
    {
        unitDesignModelId = uint.MaxValue;
        if (string.IsNullOrEmpty(unitDesignName))
        {
            Diagnostics.LogError("GenerateUnitDesignModelId: unit design name is either null or empty.");
            return false;
        }

        try
        {
            IDatabase<UnitDesign> unitDesigns = Databases.GetDatabase<UnitDesign>(false);
            Diagnostics.Assert(unitDesigns != null);

            UnitDesign unitDesign;
            // Names missing from the design database fall back to the profile database; only when
            // both miss does the method fail.
            if (!unitDesigns.TryGetValue((StaticString)unitDesignName, out unitDesign))
            {
                IDatabase<UnitProfile> unitProfiles = Databases.GetDatabase<UnitProfile>(false);
                UnitProfile unitProfile;
                if (!unitProfiles.TryGetValue((StaticString)unitDesignName, out unitProfile))
                {
                    Diagnostics.LogError("GenerateUnitDesignModelId: unit design/profile ('{0}') is not available.", unitDesignName);
                    return false;
                }
            }
        }
        catch (InvalidOperationException exception)
        {
            Diagnostics.LogError("{0} : GenerateUnitDesignModelId failed because unit design's name ('{1}') is not unique.", exception.Message, unitDesignName);
            return false;
        }

        // The post-increment returns the current counter value and advances it, so successive
        // calls yield consecutive ids.
        unitDesignModelId = nextAvailableUnitDesignModelId++;
        return true;
    }

    // The binary search by GUID gives correct answers only while the armies list is kept sorted by
    // GUID.
    public bool ExistsArmy(GameEntityGUID guid)
    {
        int index = armies.BinarySearch(match => match.GUID.CompareTo(guid));
        return index >= 0;
    }

    // Returns null rather than throwing when no army has the GUID; it uses the same sorted binary
    // search as ExistsArmy.
    public Army GetArmy(GameEntityGUID guid)
    {
        int index = armies.BinarySearch(match => match.GUID.CompareTo(guid));
        if (index < 0)
            return null;

        return armies[index];
    }

    // Resolves a GUID to any garrison of this empire. It checks armies first, then each city and
    // its camp, then occupied fortresses, then converted villages for major empires only. It
    // returns null when nothing matches.
    public IGarrison GetGarrison(GameEntityGUID guid)
    {
        int armyIndex = armies.BinarySearch(match => match.GUID.CompareTo(guid));
        if (armyIndex >= 0)
            return armies[armyIndex];

        DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
        for (int index = 0; index < departmentOfTheInterior.Cities.Count; index++)
        {
            City city = departmentOfTheInterior.Cities[index];
            if (city.GUID == guid)
                return city;

            if (city.Camp != null && city.Camp.GUID == guid)
                return city.Camp;
        }

        for (int index = 0; index < departmentOfTheInterior.OccupiedFortresses.Count; index++)
        {
            if (departmentOfTheInterior.OccupiedFortresses[index].GUID == guid)
                return departmentOfTheInterior.OccupiedFortresses[index];
        }

        MajorEmpire majorEmpire = base.Empire as MajorEmpire;
        if (majorEmpire != null)
        {
            for (int index = 0; index < majorEmpire.ConvertedVillages.Count; index++)
            {
                if (majorEmpire.ConvertedVillages[index].GUID == guid)
                    return majorEmpire.ConvertedVillages[index];
            }
        }

        return null;
    }

    // Returns a new read-only snapshot on each call. It is empty when the armies list is null or
    // no army has a hero.
    public ReadOnlyCollection<Army> GetHeroLedArmies()
    {
        List<Army> heroLedArmies = new List<Army>();
        if (armies != null)
        {
            for (int index = 0; index < armies.Count; index++)
            {
                if (armies[index].Hero != null)
                    heroLedArmies.Add(armies[index]);
            }
        }

        return heroLedArmies.AsReadOnly();
    }

    // The amount is multiplied directly by maximum health: with max 200, health 50 and amount
    // 0.25, health becomes 100. The result is clamped to [1, max], so even a negative amount
    // leaves at least 1.
    public void HealUnitByAmountInPercent(Unit unit, float amount)
    {
        float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        float health = unit.GetPropertyValue(SimulationProperties.Health);
        health = Math.Max(1f, Math.Min(maximumHealth, health + maximumHealth * amount));
        unit.SetPropertyBaseValue(SimulationProperties.Health, health);

        // The owning garrison is refreshed so its aggregated values pick up the new unit health.
        SimulationObjectWrapper garrison = unit.Garrison;
        if (garrison != null)
            garrison.Refresh(false);
    }

    // Fully destroys an army owned by this agency. An army not in the list is ignored, so a second
    // call does nothing.
    public void RemoveArmy(Army army)
    {
        if (!armies.Remove(army))
            return;

        // The destroyed event is built first, while the army's GUID and empire are still readable;
        // it is only sent at the very end.
        EventArmyDestroyed eventArmyDestroyed = new EventArmyDestroyed(army.GUID, army.Empire.Index);

        // Ongoing activities are stopped before the army leaves the list notifications and the
        // empire's children, so their teardown still sees a live army.
        if (army.PillageTarget.IsValid)
            StopPillage(army);

        if (army.IsAspirating)
            StopAspirating(army);

        if (army.IsDismantlingDevice)
        {
            ITerraformDeviceRepositoryService terraformDeviceRepositoryService = GameService.Game.Services.GetService<ITerraformDeviceRepositoryService>();
            TerraformDevice terraformDevice = terraformDeviceRepositoryService[army.DismantlingDeviceTarget] as TerraformDevice;
            StopDismantelingDevice(army, terraformDevice);
        }

        if (army.Hero != null)
        {
            DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
            departmentOfEducation.UnassignHero(army.Hero);
        }

        OnArmiesCollectionChange(CollectionChangeAction.Remove, army);

        // The region is read from the army's position before it is unregistered and disposed, and
        // is used by both siege checks below.
        Region region = WorldPositionningService.GetRegion(army.WorldPosition);
        GameEntityRepositoryService.Unregister(army);
        base.Empire.RemoveChild(army);
        base.Empire.Refresh(false);

        // A naval siege on a foreign city in the region is stopped before disposal, while the army
        // object is still passed in as the besieger.
        if (region.City != null && region.City.Empire != base.Empire)
        {
            DepartmentOfTheInterior cityDepartmentOfTheInterior = region.City.Empire.GetAgency<DepartmentOfTheInterior>();
            if (cityDepartmentOfTheInterior != null)
                cityDepartmentOfTheInterior.StopNavalSiege(region.City, army);
        }

        army.Dispose();

        // The land siege check runs after disposal and stops the siege only if this empire is the
        // besieger and the city's department says the siege no longer holds.
        if (region.City != null && region.City.Empire != base.Empire)
        {
            DepartmentOfTheInterior cityDepartmentOfTheInterior = region.City.Empire.GetAgency<DepartmentOfTheInterior>();
            if (cityDepartmentOfTheInterior != null && region.City.BesiegingEmpire == base.Empire && cityDepartmentOfTheInterior.NeedToStopSiege(region.City))
                cityDepartmentOfTheInterior.StopSiege(region.City);
        }

        IEventService eventService = Services.GetService<IEventService>();
        if (eventService != null)
            eventService.Notify(eventArmyDestroyed);
    }

    // Detaches an army from this empire without unregistering or disposing it. Like RemoveArmy it
    // ignores armies that are not in the list, but it sends no destroyed event.
    public void ReleaseArmy(Army army)
    {
        if (!armies.Remove(army))
            return;

        if (army.PillageTarget.IsValid)
            StopPillage(army);

        if (army.IsAspirating)
            StopAspirating(army);

        if (army.IsDismantlingDevice)
        {
            ITerraformDeviceRepositoryService terraformDeviceRepositoryService = GameService.Game.Services.GetService<ITerraformDeviceRepositoryService>();
            TerraformDevice terraformDevice = terraformDeviceRepositoryService[army.DismantlingDeviceTarget] as TerraformDevice;
            StopDismantelingDevice(army, terraformDevice);
        }

        if (army.Hero != null)
        {
            DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
            departmentOfEducation.UnassignHero(army.Hero);
        }

        OnArmiesCollectionChange(CollectionChangeAction.Remove, army);
        // The army's empire is cleared before it is removed from the empire's children and the
        // empire is refreshed.
        army.Empire = null;
        base.Empire.RemoveChild(army);
        base.Empire.Refresh(false);

        Region region = WorldPositionningService.GetRegion(army.WorldPosition);
        // Siege cleanup and the visibility notification happen only when the army stands in a
        // region whose city belongs to another empire.
        if (region.City != null && region.City.Empire != base.Empire)
        {
            DepartmentOfTheInterior cityDepartmentOfTheInterior = region.City.Empire.GetAgency<DepartmentOfTheInterior>();
            if (cityDepartmentOfTheInterior != null)
            {
                if (region.City.BesiegingEmpire == base.Empire && cityDepartmentOfTheInterior.NeedToStopSiege(region.City))
                    cityDepartmentOfTheInterior.StopSiege(region.City);

                cityDepartmentOfTheInterior.StopNavalSiege(region.City, army);
            }

            visibilityService.NotifyVisibilityHasChanged(base.Empire as global::Empire);
        }
    }

    // Subtracts a flat damage from current health without clamping, so health can go below zero.
    public void WoundUnit(Unit unit, float damage)
    {
        float health = unit.GetPropertyValue(SimulationProperties.Health);
        unit.SetPropertyBaseValue(SimulationProperties.Health, health - damage);

        // Units in a garrison go through the garrison's life update and cleanup. A hero outside
        // any garrison is marked injured once its health reaches zero or less.
        if (unit.Garrison != null)
        {
            UpdateLifeAfterEncounter(unit.Garrison);
            CleanGarrisonAfterEncounter(unit.Garrison);
        }
        else if (unit.UnitDesign is UnitProfile && health - damage <= 0f)
        {
            DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
            Diagnostics.Assert(departmentOfEducation != null);
            departmentOfEducation.InjureHero(unit, true);
        }

        // The final refresh is skipped when the unit no longer has a simulation object.
        if (unit.SimulationObject != null)
            unit.Refresh(false);
    }

    // Unlike HealUnitByAmountInPercent, damage here is in percent: damage 25 on max health 200
    // removes 50. There is no hero-injury branch for units without a garrison.
    public void WoundUnitByAmountInPercent(Unit unit, float damage)
    {
        float maximumHealth = unit.GetPropertyValue(SimulationProperties.MaximumHealth);
        float health = unit.GetPropertyValue(SimulationProperties.Health);
        unit.SetPropertyBaseValue(SimulationProperties.Health, health - maximumHealth * damage / 100f);

        if (unit.Garrison != null)
        {
            UpdateLifeAfterEncounter(unit.Garrison);
            CleanGarrisonAfterEncounter(unit.Garrison);
        }

        unit.Refresh(false);
    }

    // Creates one unit per design name, each with a freshly generated GUID. Names whose unit
    // creation returns null are skipped without a log entry.
    internal void CreateUnitInGarrison(StaticString[] unitDesignNames, IGarrison garrison)
    {
        for (int index = 0; index < unitDesignNames.Length; index++)
        {
            GameEntityGUID guid = GameEntityRepositoryService.GenerateGUID();
            Unit unit = CreateUnitByDesignName(guid, unitDesignNames[index]);
            if (unit != null)
            {
                // Each unit is refreshed and given its experience reward before it joins the
                // garrison.
                unit.Refresh(true);
                unit.UpdateExperienceReward(base.Empire);
                unit.UpdateShiftingForm();
                garrison.AddUnit(unit);
            }
        }
    }

    // Builds an army at a position from unit descriptors. Descriptors with a zero GUID or an
    // unresolvable design are skipped, and at most one hero is taken. It fails when no unit or
    // hero results, unless allowEmpty is set.
    internal bool CreateArmy(GameEntityGUID armyGUID, UnitDescriptor[] unitDescriptors, WorldPosition position, out Army army, bool onlyDefaultUnitDesign = false, bool allowEmpty = false)
    {
        army = null;
        if (armyGUID == GameEntityGUID.Zero)
        {
            Diagnostics.LogError("Skipping army creation process because the game entity guid is null.");
            return false;
        }

        // The army object is created and positioned before any descriptor is checked.
        army = CreateArmy(armyGUID, false);
        army.SetWorldPositionWithEstimatedTimeOfArrival(position, Game.Time);

        List<Unit> units = new List<Unit>();
        Unit hero = null;

        if (unitDescriptors != null)
        {
            for (int index = 0; index < unitDescriptors.Length; index++)
            {
                if (unitDescriptors[index].GameEntityGUID == GameEntityGUID.Zero)
                {
                    Diagnostics.LogError("Skipping unit descriptor #{0} because the game entity GUID is null.", index);
                    continue;
                }

                StaticString unitDesignName = unitDescriptors[index].UnitDesignName;
                Unit unit = null;
                UnitDesign unitDesign = null;

                IDatabase<UnitProfile> unitProfiles = Databases.GetDatabase<UnitProfile>(false);
                UnitProfile unitProfile;
                // A descriptor counts as a hero only when its name is a unit profile flagged as
                // hero. Later hero descriptors and heroes for minor empires are skipped.
                if (unitProfiles.TryGetValue(unitDesignName, out unitProfile) && unitProfile.IsHero)
                {
                    if (hero != null)
                    {
                        Diagnostics.LogWarning("Skipping unit descriptor #{0} (which is a hero) because the army #{1} already contains a hero.", index, army.GUID);
                        continue;
                    }

                    if (base.Empire is MinorEmpire)
                    {
                        Diagnostics.LogError("You are trying to create an army with a hero for a MinorEmpire, you shouldn't...");
                        continue;
                    }

                    DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
                    Diagnostics.Assert(departmentOfEducation != null);
                    hero = departmentOfEducation.CreateHero(unitDescriptors[index].GameEntityGUID, unitProfile);
                    unitDesign = unitProfile;
                    unit = hero;
                }

                if (unit == null)
                {
                    // Designs already available to this empire are preferred. With
                    // onlyDefaultUnitDesign, only revision 0 designs match.
                    unitDesign = UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault(iterator => (!onlyDefaultUnitDesign || iterator.ModelRevision == 0u) && iterator.Name == unitDesignName);
                    if (unitDesign == null)
                    {
                        // When no available design matches, the database design is cloned together
                        // with its equipment set. The clone takes the descriptor's model, gets
                        // revision 0, is hidden, and is registered so later lookups find it.
                        UnitDesign databaseUnitDesign = null;
                        IDatabase<UnitDesign> unitDesigns = Databases.GetDatabase<UnitDesign>(false);
                        Diagnostics.Assert(unitDesigns != null);
                        if (!unitDesigns.TryGetValue(unitDesignName, out databaseUnitDesign))
                        {
                            Diagnostics.LogError("Skipping unit #{0} (unit design: '{1}') because we can't retrieve the unit design.", index, unitDesignName);
                            continue;
                        }

                        unitDesign = databaseUnitDesign.Clone() as UnitDesign;
                        unitDesign.UnitEquipmentSet = databaseUnitDesign.UnitEquipmentSet.Clone() as UnitEquipmentSet;
                        unitDesign.Model = unitDescriptors[index].UnitDesignModel;
                        unitDesign.ModelRevision = 0u;
                        unitDesign.Hidden = true;
                        AddUnitDesign(unitDesign, unitDesign.Model, UnitDesignState.Hidden);
                    }

                    unit = CreateUnitByDesign(unitDescriptors[index].GameEntityGUID, unitDesign);
                    if (unit == null)
                        Diagnostics.LogError("Skipping unit #{0} (unit design: '{1}') because the unit creation failed.", index, unitDesignName);
                    else
                        units.Add(unit);
                }
            }
        }

        // A hero alone is enough for the army to be kept.
        if (units.Count == 0 && hero == null && !allowEmpty)
        {
            Diagnostics.LogError("Skipping army creation process because the list of units is empty.");
            return false;
        }

        if (hero != null)
            army.SetHero(hero);

        // The name is generated after the hero is set but before the standard units below are
        // added to the army.
        army.ClientLocalizedName = GenerateArmyClientLocalizedName(army);

        // Units are refreshed and given their experience reward before they join the army; the
        // army is then refreshed and handed to AddArmy.
        for (int index = 0; index < units.Count; index++)
        {
            units[index].Refresh(true);
            units[index].UpdateExperienceReward(base.Empire);
            army.AddUnit(units[index]);
        }

        army.Refresh(true);
        AddArmy(army);
        return true;
    }

    // Builds a copy of a unit under the given GUID. The copy gets its own UnitDesign from Clone,
    // then ranks, skills and serializable properties are copied, equipment is applied, and the
    // copy is refreshed.
    internal Unit GenerateClone(Unit unit, GameEntityGUID temporaryGuid)
    {
        Unit clone = CreateUnitByDesign(temporaryGuid, unit.UnitDesign);
        clone.UnitDesign = unit.UnitDesign.Clone() as UnitDesign;
        clone.CopyRanksFrom(unit);
        clone.CopySkillsFrom(unit);
        clone.CopySerializablePropertiesFrom(unit);
        ApplyEquipmentSet(clone);
        clone.Refresh(true);
        clone.UpdateExperienceReward(base.Empire);
        return clone;
    }

    // The temporary tag is added only when creation succeeded; a null result is returned
    // unchanged.
    internal Unit CreateTemporaryUnit(GameEntityGUID guid, UnitDesign unitDesign)
    {
        Unit unit = CreateUnitByDesign(guid, unitDesign);
        if (unit != null)
            unit.SimulationObject.Tags.AddTag(TagTemporary);

        return unit;
    }

    // Reacts only to the elimination of this agency's own empire, draining the armies list from
    // the end.
    internal virtual void OnEmpireEliminated(global::Empire empire, bool authorized)
    {
        if (empire.Index != base.Empire.Index)
            return;

        while (armies.Count > 0)
        {
            Army army = armies[armies.Count - 1];
            // Standard units are removed, unregistered and disposed one by one, from the last to
            // the first.
            for (int index = army.StandardUnits.Count - 1; index >= 0; index--)
            {
                Unit unit = army.StandardUnits[index];
                army.RemoveUnit(unit);
                GameEntityRepositoryService.Unregister(unit);
                unit.Dispose();
            }

            if (army.Hero != null)
            {
                DepartmentOfEducation departmentOfEducation = base.Empire.GetAgency<DepartmentOfEducation>();
                if (departmentOfEducation != null)
                    departmentOfEducation.UnassignHero(army.Hero);
            }

            // RemoveArmy takes the army out of the list, which is what makes the while loop end.
            RemoveArmy(army);
        }
    }

    // Registers the design as hidden under a new model id from the shared counter.
    internal UnitDesign RegisterHeroUnitDesign(UnitDesign unitDesign)
    {
        return AddUnitDesign(unitDesign, nextAvailableUnitDesignModelId++, UnitDesignState.Hidden);
    }

    // Like RegisterHeroUnitDesign but with a caller-chosen state; both consume one model id per
    // call.
    internal UnitDesign RegisterUnitDesign(UnitDesign unitDesign, UnitDesignState state)
    {
        return AddUnitDesign(unitDesign, nextAvailableUnitDesignModelId++, state);
    }

    internal void AddCatspawUnitDesignAndRetrofit(Unit unit, bool catspaw)
    {
        // An existing design with the same name and the requested mercenary tag is reused as is. A
        // tagged clone is made only when none is available.
        UnitDesign unitDesign = UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault(iterator => iterator.Name == unit.UnitDesign.Name && iterator.Tags.Contains(TradableUnit.ReadOnlyMercenary) == catspaw);
        if (unitDesign == null)
        {
            // The new design keeps the original model value rather than drawing a new id; only its
            // mercenary tag differs.
            unitDesign = unit.UnitDesign.Clone() as UnitDesign;
            if (catspaw)
                unitDesign.Tags.AddTag(TradableUnit.ReadOnlyMercenary);
            else
                unitDesign.Tags.RemoveTag(TradableUnit.ReadOnlyMercenary);

            AddUnitDesign(unitDesign, unitDesign.Model, UnitDesignState.Available);
        }

        // The unit is switched to the found or created design; no further retrofit step is taken
        // here.
        unit.UnitDesign = unitDesign;
    }

    [ToutePourrite]
    internal void UnlockUnitDesign()
    {
        // Only the body definition set is cleared; designs already registered are not removed
        // before valid ones are added again.
        availableUnitBodyDefinitions.Clear();

        Diagnostics.Assert(unitBodyDefinitionDatabase != null);
        UnitBodyDefinition[] unitBodyDefinitions = unitBodyDefinitionDatabase.GetValues();
        Diagnostics.Assert(unitBodyDefinitions != null);
        foreach (UnitBodyDefinition unitBodyDefinition in unitBodyDefinitions.Where(isUnitBodyDefinitionValid))
            AddUnitBodyDefinition(unitBodyDefinition);

        Diagnostics.Assert(unitDesignDatabase != null);
        IEnumerable<UnitDesign> validUnitDesigns = unitDesignDatabase.Where(unitDesign => UnitDesignDatabase.CheckWhetherUnitDesignIsValid(unitDesign));
        foreach (UnitDesign unitDesign in validUnitDesigns)
            AddUnitDesign(unitDesign, unitDesign.Model, unitDesign.Hidden ? UnitDesignState.Hidden : UnitDesignState.Available);
    }
}
