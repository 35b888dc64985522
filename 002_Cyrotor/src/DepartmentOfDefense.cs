public partial class DepartmentOfDefense : Cyrotor.Unity.Game.Agency, Cyrotor.Xml.Serialization.IXmlSerializable, IUnitDesignDatabase {
    /// <summary>
    /// Validates the order's source and destination as registered garrisons, then moves each listed
    /// unit across. For every moved unit it adjusts embarked mode and remaining movement.
    /// Afterwards it settles the hero, removes or refreshes the source, updates privateer status
    /// and sails on the destination, and refreshes it last.
    /// </summary>
    private System.Collections.IEnumerator TransferUnitsProcessor(OrderTransferUnits order) {
        IGameEntity gameEntity = null;
        if (!GameEntityRepositoryService.TryGetValue(order.SourceGuid, out gameEntity)) {
            Cyrotor.Diagnostics.LogError("Skipping garrison unit transfer process because the target garrison entity guid is not valid.");
            yield break;
        }
        if (!(gameEntity is IGarrison)) {
            Cyrotor.Diagnostics.LogError("Skipping garrison unit transfer process because the target game entity is not a garrison.");
            yield break;
        }
        IGarrison source = (object)gameEntity as IGarrison;
        // Only the source must belong to this department's empire; the destination is resolved
        // further down without any ownership check.
        if (source.Empire != Empire) {
            Cyrotor.Diagnostics.LogError("Skipping garrison unit transfer process because the target source is not part of the department's empire.");
            yield break;
        }
        if (!GameEntityRepositoryService.TryGetValue(order.DestinationGuid, out gameEntity)) {
            Cyrotor.Diagnostics.LogError("Skipping garrison unit transfer process because the target destination entity guid is not valid.");
            yield break;
        }
        if (!(gameEntity is IGarrison)) {
            Cyrotor.Diagnostics.LogError("Skipping garrison unit transfer process because the target game entity is not a garrison.");
            yield break;
        }
        IGarrison destination = (object)gameEntity as IGarrison;
        WorldPosition sourcePosition = ((object)source as IWorldPositionable).WorldPosition;
        WorldPosition destinationPosition = ((object)destination as IWorldPositionable).WorldPosition;
        IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        // A City, Village or Camp destination zeroes the movement of every transferred unit, so no
        // path-cost calculation is done for those.
        bool isCityOrVillage = destination is City || destination is Village || destination is Camp;
        int index = 0;
        while (index < order.TransferedUnitGuids.Length) {
            // GUIDs that the repository cannot resolve are skipped without logging, and the loop
            // moves on to the next entry.
            if (GameEntityRepositoryService.TryGetValue(order.TransferedUnitGuids[index], out gameEntity)) {
                Unit unit = (object)gameEntity as Unit;
                // A unit that is the source's hero moves through the hero slot (SetHero) rather
                // than the standard unit list; every other unit is removed from the source and
                // added to the destination.
                if (unit != source.Hero) {
                    source.RemoveUnit(unit);
                    destination.AddUnit(unit);
                } else {
                    source.SetHero(null);
                    destination.SetHero(unit);
                }
                // Units tagged as seafaring keep their current mode. All others become embarked
                // exactly when the destination tile's movement capacity is Water, and disembarked
                // otherwise.
                if (!unit.SimulationObject.Tags.Contains(DownloadableContent16.SeafaringUnit)) {
                    unit.SwitchToEmbarkedUnit(PathfindingService.GetTileMovementCapacity(destinationPosition, PathfindingFlags.None) == PathfindingMovementCapacity.Water);
                }
                if (isCityOrVillage) {
                    unit.SetPropertyBaseValue(SimulationProperties.MovementRatio, 0f);
                } else if (sourcePosition != destinationPosition) {
                    // Movement is charged as a fraction of the unit's maximum at the destination.
                    // For example, a cost of 2 with a maximum of 4 gives 0.5, so a current ratio
                    // of 1.0 becomes a base value of 0.5. When source and destination share a
                    // position, movement is left unchanged.
                    float cost = PathfindingService.GetTransitionCost(sourcePosition, destinationPosition, unit, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreFogOfWar, null);
                    float maximumMovement = PathfindingService.GetMaximumMovementPoints(destinationPosition, unit, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreFogOfWar);
                    // A maximum of zero or less makes the ratio infinite, which zeroes movement
                    // instead of dividing by zero.
                    float costRatio = !(maximumMovement > 0f) ? float.PositiveInfinity : cost / maximumMovement;
                    if (float.IsPositiveInfinity(costRatio)) {
                        unit.SetPropertyBaseValue(SimulationProperties.MovementRatio, 0f);
                    } else {
                        // The new base value is derived from the current property value (not the
                        // base value), minus the cost ratio.
                        float movementRatio = unit.GetPropertyValue(SimulationProperties.MovementRatio);
                        unit.SetPropertyBaseValue(SimulationProperties.MovementRatio, movementRatio - costRatio);
                    }
                }
                // The damageable-terrain check runs only when the content service exists and that
                // content is shared.
                if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName)) {
                    CheckUnitOnDamageableTerrain(unit);
                }
            }
            index++;
        }
        // Once a source army has no standard units left but still holds a hero, the hero follows
        // to a hero-less destination army. This lets the source become empty, and the hero's
        // embarked state is matched to the destination tile.
        if (source.StandardUnits.Count == 0 && source is Army && source.Hero != null && destination is Army && destination.Hero == null) {
            Unit hero = source.Hero;
            source.SetHero(null);
            destination.SetHero(hero);
            destination.Hero.SwitchToEmbarkedUnit(PathfindingService.GetTileMovementCapacity(destinationPosition, PathfindingFlags.None) == PathfindingMovementCapacity.Water);
        }
        // An emptied source is handed to RemoveArmy. Otherwise a wrapped source is refreshed
        // before its detection and sails are recomputed, so both read the new unit composition.
        if (source.IsEmpty) {
            RemoveArmy((object)source as Army);
        } else if (source is Cyrotor.Unity.Simulation.SimulationObjectWrapper) {
            Cyrotor.Unity.Simulation.SimulationObjectWrapper wrapper = (object)source as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
            wrapper.Refresh(false);
            if (EnableDetection && source is Army) {
                UpdateDetection((Army)(object)source);
            }
            if (source is Army) {
                Army sourceArmy = (Army)(object)source;
                sourceArmy.SetSails();
            }
        }
        if (destination is Army) {
            Army destinationArmy = (Army)(object)destination;
            // Privateer status survives only when the destination has no hero and every standard
            // unit's design carries the mercenary tag. Any hero, or any non-mercenary unit, turns
            // it off once.
            if (destinationArmy.IsPrivateers) {
                if (destinationArmy.Hero != null) {
                    TogglePrivateers(destinationArmy, false);
                } else {
                    foreach (Unit standardUnit in destinationArmy.StandardUnits) {
                        Cyrotor.Diagnostics.Assert(!(standardUnit.UnitDesign == null));
                        if (!standardUnit.UnitDesign.Tags.Contains(TradableUnit.ReadOnlyMercenary)) {
                            TogglePrivateers(destinationArmy, false);
                            break;
                        }
                    }
                }
            }
            // Sails are recomputed for every destination army after the unit changes and any
            // privateer toggle.
            destinationArmy.SetSails();
        }
        // The destination is refreshed after the privateer toggle and sails update, so detection
        // is computed from its final state.
        if (destination is Cyrotor.Unity.Simulation.SimulationObjectWrapper) {
            Cyrotor.Unity.Simulation.SimulationObjectWrapper wrapper = (object)destination as Cyrotor.Unity.Simulation.SimulationObjectWrapper;
            wrapper.Refresh(false);
            if (EnableDetection && destination is Army) {
                UpdateDetection((Army)(object)destination);
            }
        }
        yield break;
    }
    /// <summary>
    /// Rejects the order when the army GUID is unknown or when a nonzero target city GUID is not
    /// registered. It also rejects any behaviour type outside the four roaming kinds and Offense.
    /// </summary>
    private bool UpdateArmyObjectivePreprocessor(OrderUpdateArmyObjective orderUpdate) {
        IGameEntity gameEntity = null;
        if (!GameEntityRepositoryService.TryGetValue(orderUpdate.ArmyGUID, out gameEntity)) {
            Cyrotor.Diagnostics.LogWarning("Order preprocessing failed because the army is not referenced (guid = {0:X8}).", new object[]{orderUpdate.ArmyGUID});
            return false;
        }
        if (orderUpdate.Objective.TargetCityGUID != 0ul && !GameEntityRepositoryService.Contains((GameEntityGUID)orderUpdate.Objective.TargetCityGUID)) {
            Cyrotor.Diagnostics.LogWarning("Order preprocessing failed because the city target is not referenced (guid = {0:X8}).", new object[]{orderUpdate.Objective.ToString()});
            return false;
        }
        switch (orderUpdate.Objective.BehaviourType) {
        case QuestArmyObjective.QuestBehaviourType.Roaming:
        case QuestArmyObjective.QuestBehaviourType.PacifistRoaming:
        case QuestArmyObjective.QuestBehaviourType.SeaMonsterRoaming:
        case QuestArmyObjective.QuestBehaviourType.FleeRoaming:
            break;
        case QuestArmyObjective.QuestBehaviourType.Offense:
            // Offense passes when either the target city is registered or a target empire index
            // other than -1 is given; only having neither fails.
            if (!GameEntityRepositoryService.Contains((GameEntityGUID)orderUpdate.Objective.TargetCityGUID) && orderUpdate.Objective.TargetEmpireIndex == -1) {
                Cyrotor.Diagnostics.LogWarning("Order preprocessing failed because the city target is not referenced (guid = {0:X8}).", new object[]{orderUpdate.Objective.ToString()});
                return false;
            }
            break;
        default:
            Cyrotor.Diagnostics.LogWarning("Order preprocessing failed because the behaviour is undefined).");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Makes no state change itself; it only raises objectiveUpdateChange, when a handler is
    /// attached, with the army GUID and the new objective.
    /// </summary>
    private System.Collections.IEnumerator UpdateArmyObjectiveProcessor(OrderUpdateArmyObjective orderUpdate) {
        ArmyObjectiveUpdatedEventArgs eventArgs = new ArmyObjectiveUpdatedEventArgs(orderUpdate.ArmyGUID, orderUpdate.Objective);
        if ((object)objectiveUpdateChange != null) {
            objectiveUpdateChange.Invoke(this, eventArgs);
        }
        yield break;
    }
    /// <summary>
    /// Compares the militia's slot limit (truncated to int) with its unit count and records in the
    /// order which GUIDs to create or remove. The processor then reuses these GUIDs instead of
    /// generating its own. When the count equals the limit, the order is left untouched and still
    /// accepted.
    /// </summary>
    private bool UpdateMilitiaPreprocessor(OrderUpdateMilitia order) {
        IGameEntity gameEntity;
        if (!GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City)) {
            Cyrotor.Diagnostics.LogError("Preprocessor failed because city guid is invalid. Empire={0}, CityGuid={1}", new object[]{base.Empire.Index, order.CityGuid});
            return false;
        }
        City city = (object)gameEntity as City;
        int maximumUnitCount = (int)city.Militia.GetPropertyValue(SimulationProperties.MaximumUnitSlotCount);
        int unitCount = city.Militia.UnitsCount;
        if (unitCount < maximumUnitCount) {
            // At most 10 units are created per order. With a limit of 6 and 1 unit, 5 GUIDs are
            // generated; with a limit of 15 and 0 units, only 10 are.
            int createCount = System.Math.Min(maximumUnitCount - unitCount, 10);
            GameEntityGUID[] createdGuids = new GameEntityGUID[createCount];
            for (int index = 0; index < createdGuids.Length; index++) {
                createdGuids[index] = GameEntityRepositoryService.GenerateGUID();
            }
            order.MilitiaUnitGuid = createdGuids;
            order.Create = true;
        }
        if (maximumUnitCount < unitCount) {
            Unit[] units = city.Militia.StandardUnitsAsArray;
            // Surplus units are taken from the end of the array, and the count is capped by the
            // array length so indexing stays in range. With 5 units and a limit of 3, the GUIDs of
            // units[4] and units[3] are recorded.
            int removeCount = System.Math.Min(unitCount - maximumUnitCount, units.Length);
            GameEntityGUID[] removedGuids = new GameEntityGUID[removeCount];
            for (int index = 0; index < removedGuids.Length; index++) {
                removedGuids[index] = units[units.Length - index - 1].GUID;
            }
            order.MilitiaUnitGuid = removedGuids;
            order.Create = false;
        }
        return true;
    }
    /// <summary>
    /// Re-resolves the city, then either creates one militia unit per recorded GUID from the best
    /// available militia design, or removes the units with the recorded GUIDs. If no design is
    /// found, nothing is created.
    /// </summary>
    private System.Collections.IEnumerator UpdateMilitiaProcessor(OrderUpdateMilitia order) {
        IGameEntity gameEntity;
        if (!GameEntityRepositoryService.TryGetValue(order.CityGuid, out gameEntity) || !(gameEntity is City)) {
            yield break;
        }
        City city = (object)gameEntity as City;
        if (order.Create) {
            UnitDesign unitDesign = FindBestUnitDesignAvailableForMilitiaUnits();
            if (unitDesign == null) {
                Cyrotor.Diagnostics.LogError("Cannot find a unit design for the militia unit(s) to create.");
                yield break;
            }
            for (int index = 0; index < order.MilitiaUnitGuid.Length; index++) {
                CreateMilitiaUnitIntoGarrison(order.MilitiaUnitGuid[index], unitDesign, city.Militia);
            }
            yield break;
        }
        {
            int index = 0;
            while (index < order.MilitiaUnitGuid.Length) {
                Cyrotor.Diagnostics.Assert(order.MilitiaUnitGuid[index].IsValid);
                // The lambda captures index, which is read when FirstOrDefault runs, so it matches
                // the GUID for the current iteration.
                Unit unit = System.Linq.Enumerable.FirstOrDefault<Unit>(((City)(object)gameEntity).Militia.StandardUnits, new System.Func<Unit, bool>((Unit u) => {
                    return u.GUID == order.MilitiaUnitGuid[index];
                } ));
                Cyrotor.Diagnostics.Assert(!(unit == null));
                ((City)(object)gameEntity).Militia.RemoveUnit(unit);
                GameEntityRepositoryService.Unregister(unit);
                unit.Dispose();
                index++;
            }
        }
    }
    /// <summary>
    /// Accepts the order only when the GUID resolves to a registered entity that is a Unit; the
    /// processor repeats both checks when it runs.
    /// </summary>
    private bool WoundUnitPreprocessor(OrderWoundUnit order) {
        IGameEntity gameEntity;
        if (!GameEntityRepositoryService.TryGetValue(order.UnitGUID, out gameEntity)) {
            Cyrotor.Diagnostics.LogError("Order preprocessing failed because the target unit game entity is not valid.");
            return false;
        }
        if (!(gameEntity is Unit)) {
            Cyrotor.Diagnostics.LogError("Order preprocessing failed because the target game entity is not a unit.");
            return false;
        }
        return true;
    }
    private System.Collections.IEnumerator WoundUnitProcessor(OrderWoundUnit order) {
        IGameEntity gameEntity;
        if (!GameEntityRepositoryService.TryGetValue(order.UnitGUID, out gameEntity)) {
            Cyrotor.Diagnostics.LogError("Order processing failed because the target unit game entity is not valid.");
            yield break;
        }
        if (!(gameEntity is Unit)) {
            Cyrotor.Diagnostics.LogError("Order processing failed because the target game entity is not a unit.");
            yield break;
        }
        Unit unit = (object)gameEntity as Unit;
        // The order's damage amount is applied through WoundUnit.
        WoundUnit(unit, order.Damage);
    }
    /// <summary>
    /// Evaluates the conditions in turn and returns false at the first that fails. The army must
    /// not be naval. The point of interest needs an improvement, a city in its region, a non-quest
    /// type and a foreign owner. Diplomacy, pillage status, any existing pillager, village
    /// pacification, the pillage capability and, optionally, adjacency are also checked.
    /// </summary>
    public static bool CanStartPillage(Army army, PointOfInterest pointOfInterest, bool checkDistance = true) {
        if (army == null || pointOfInterest == null) {
            return false;
        }
        if (army.IsNaval) {
            return false;
        }
        if (pointOfInterest.PointOfInterestImprovement == null) {
            return false;
        }
        if (pointOfInterest.Region.City == null) {
            return false;
        }
        if (pointOfInterest.Type == (Cyrotor.StaticString)"QuestLocation" || pointOfInterest.Type == (Cyrotor.StaticString)"NavalQuestLocation") {
            return false;
        }
        if (pointOfInterest.Region.City.Empire == army.Empire) {
            return false;
        }
        DepartmentOfForeignAffairs departmentOfForeignAffairs;
        // Privateer armies skip the diplomacy check. Other armies need the owner to be an enemy or
        // tagged as a black-spot victim, but only when they have a foreign affairs agency.
        if (!army.IsPrivateers) {
            departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
            if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.IsEnnemy(pointOfInterest.Region.City.Empire) && !pointOfInterest.Region.City.Empire.SimulationObject.Tags.Contains(DiplomaticAbilityDefinition.BlackSpotVictim)) {
                return false;
            }
        }
        if (pointOfInterest.SimulationObject.Tags.Contains(PillageStatusDescriptor)) {
            return false;
        }
        // The point may already be pillaged by the same army, so repeating the check for that army
        // still passes.
        if (pointOfInterest.ArmyPillaging.IsValid && army.GUID != pointOfInterest.ArmyPillaging) {
            return false;
        }
        if (pointOfInterest.Type == (Cyrotor.StaticString)"Village" && !pointOfInterest.SimulationObject.Tags.Contains((Cyrotor.StaticString)"PacifiedVillage")) {
            return false;
        }
        // With a science agency, its CanPillage decides; without one, the decision falls back to
        // whether a specific content is shared.
        DepartmentOfScience departmentOfScience = army.Empire.GetAgency<DepartmentOfScience>();
        IDownloadableContentService downloadableContentService;
        if ((object)departmentOfScience != null) {
            if (!departmentOfScience.CanPillage()) {
                return false;
            }
        } else {
            downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
            if (!downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName)) {
                return false;
            }
        }
        int distance;
        if (checkDistance) {
            // Distance 0 (same tile) passes directly. Distance 1 additionally needs a passable
            // transition for the army's movement capacities under the attack flags. Any greater
            // distance fails.
            distance = worldPositionningServiceStatic.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition);
            if (distance > 1) {
                return false;
            }
            if (distance > 0 && !pathfindingServiceStatic.IsTransitionPassable(army.WorldPosition, pointOfInterest.WorldPosition, army.GenerateContext().MovementCapacities, OrderAttack.AttackFlags)) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Runs only the army-independent checks of CanStartPillage: improvement, owning city,
    /// non-quest type and pacified village. Ownership, diplomacy and existing pillage state are not
    /// considered.
    /// </summary>
    public static bool IsPointOfInterestSuitableForPillage(PointOfInterest pointOfInterest) {
        if (pointOfInterest == null) {
            return false;
        }
        if (pointOfInterest.PointOfInterestImprovement == null) {
            return false;
        }
        if (pointOfInterest.Region.City == null) {
            return false;
        }
        if (pointOfInterest.Type == (Cyrotor.StaticString)"QuestLocation" || pointOfInterest.Type == (Cyrotor.StaticString)"NavalQuestLocation") {
            return false;
        }
        if (pointOfInterest.Type == (Cyrotor.StaticString)"Village" && !pointOfInterest.SimulationObject.Tags.Contains((Cyrotor.StaticString)"PacifiedVillage")) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Resolves the point of interest from the army's pillage target via the static repository. An
    /// unresolved link passes null, and the three-argument overload then clears only the army side.
    /// </summary>
    public static void StopPillage(Army army) {
        PointOfInterest pointOfInterest = null;
        IGameEntity gameEntity = null;
        if (gameEntityRepositoryServiceStatic.TryGetValue(army.PillageTarget, out gameEntity)) {
            pointOfInterest = (object)gameEntity as PointOfInterest;
        }
        StopPillage(army, pointOfInterest);
    }
    public static void StopPillage(PointOfInterest pointOfInterest) {
        Army army = null;
        IGameEntity gameEntity = null;
        if (gameEntityRepositoryServiceStatic.TryGetValue(pointOfInterest.ArmyPillaging, out gameEntity)) {
            army = (object)gameEntity as Army;
        }
        StopPillage(army, pointOfInterest);
    }
    /// <summary>
    /// Each side is cleared independently by resetting its link to GameEntityGUID.Zero and
    /// refreshing, so either argument may be null.
    /// </summary>
    public static void StopPillage(Army army, PointOfInterest pointOfInterest) {
        if (army != null) {
            army.SetPillageTarget(GameEntityGUID.Zero);
            army.Refresh(false);
        }
        if (pointOfInterest != null) {
            pointOfInterest.SetArmyPillaging(GameEntityGUID.Zero);
            pointOfInterest.Refresh(false);
        }
    }
    /// <summary>
    /// Remaining turns are ceil(defense / power): a defense of 10 against a power of 3 gives 3.33,
    /// rounded up to 4. A power of zero or less returns -1.
    /// </summary>
    public static int GetRemainingTurnToPillage(Army army, PointOfInterest pointOfInterest) {
        float pillageDefense = pointOfInterest.GetPropertyValue(SimulationProperties.PillageDefense);
        float pillagePower = army.GetPropertyValue(SimulationProperties.PillagePower);
        int remainingTurns = -1;
        if (pillagePower > 0f) {
            remainingTurns = UnityEngine.Mathf.CeilToInt(pillageDefense / pillagePower);
        }
        return remainingTurns;
    }
    /// <summary>
    /// Returns 0 when the link cannot be resolved to the expected entity type, which differs from
    /// the -1 that the static overload returns for no pillage power.
    /// </summary>
    public int GetRemainingTurnToPillage(Army army) {
        IGameEntity gameEntity = null;
        if (GameEntityRepositoryService.TryGetValue(army.PillageTarget, out gameEntity)) {
            PointOfInterest pointOfInterest = (object)gameEntity as PointOfInterest;
            if (pointOfInterest != null) {
                return GetRemainingTurnToPillage(army, pointOfInterest);
            }
        }
        return 0;
    }
    public int GetRemainingTurnToPillage(PointOfInterest pointOfInterest) {
        IGameEntity gameEntity = null;
        if (GameEntityRepositoryService.TryGetValue(pointOfInterest.ArmyPillaging, out gameEntity)) {
            Army army = (object)gameEntity as Army;
            if (army != null) {
                return GetRemainingTurnToPillage(army, pointOfInterest);
            }
        }
        return 0;
    }
    /// <summary>
    /// Links both sides only when CanStartPillage passes with the distance check, and otherwise
    /// does nothing silently. The start notification is sent for the empire owning the region's
    /// city.
    /// </summary>
    private void StartPillage(Army army, PointOfInterest pointOfInterest) {
        if (CanStartPillage(army, pointOfInterest, true)) {
            pointOfInterest.SetArmyPillaging(army.GUID);
            army.SetPillageTarget(pointOfInterest.GUID);
            if (EventService != null && pointOfInterest.Region.City != null) {
                Empire empire = pointOfInterest.Region.City.Empire;
                EventService.Notify(new EventPillageStarted(empire, army, pointOfInterest));
            }
        }
    }
    /// <summary>
    /// An empty or null cost list is always Ok. Otherwise, a hero who is infiltrating or
    /// infiltrated as a spy is refused, while a hero in no garrison is Ok. Then come checks on the
    /// garrison's position and ownership, followed by checks for a besieged city or a locked or
    /// fighting army.
    /// </summary>
    public DepartmentOfDefense.CheckRetrofitPrerequisitesResult CheckRetrofitPrerequisites(Unit unit, IConstructionCost[] costs) {
        if (costs == null || costs.Length == 0) {
            return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.Ok;
        }
        UnitProfile unitProfile = (object)unit.UnitDesign as UnitProfile;
        DepartmentOfIntelligence departmentOfIntelligence;
        IGarrison spyGarrison;
        InfiltrationProcessus.InfiltrationState infiltrationState;
        IWorldPositionable worldPositionable;
        Fortress fortress;
        Region region;
        Army army;
        City city;
        bool onlyEmpireMoney;
        int index;
        Army garrisonArmy;
        if (unitProfile != null && unitProfile.IsHero) {
            departmentOfIntelligence = base.Empire.GetAgency<DepartmentOfIntelligence>();
            if (departmentOfIntelligence != null && departmentOfIntelligence.TryGetGarrisonForSpy(unit.GUID, out spyGarrison, out infiltrationState)) {
                switch (infiltrationState) {
                case InfiltrationProcessus.InfiltrationState.OnGoing:
                case InfiltrationProcessus.InfiltrationState.Infiltrated:
                    return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.RegionDoesntBelongToUs;
                }
            }
            if (unit.Garrison == null) {
                return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.Ok;
            }
        }
        // Position checks apply only to garrisons that have a world position; an invalid position
        // fails before any region lookup.
        worldPositionable = (object)unit.Garrison as IWorldPositionable;
        if (worldPositionable != null) {
            if (!worldPositionable.WorldPosition.IsValid) {
                return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.WorldPositionIsNotValid;
            }
            if (unit.Garrison != null) {
                fortress = (object)unit.Garrison as Fortress;
                // A fortress occupied by this empire skips the region check entirely.
                if (fortress == null || fortress.Occupant.Index != base.Empire.Index) {
                    region = WorldPositionningService.GetRegion(worldPositionable.WorldPosition);
                    // A missing region always fails this test, even for a unit with the
                    // rapid-mutation ability. An owned region, or that ability, is otherwise
                    // enough.
                    if (region == null || !region.BelongToEmpire((object)base.Empire as Empire) && !unit.CheckUnitAbility(UnitAbility.ReadonlyRapidMutation, -1)) {
                        army = (object)unit.Garrison as Army;
                        // In a foreign or unknown region, only an army whose hero has the
                        // portable-forge ability with the forge active may still retrofit.
                        if (army != null && army.Hero != null) {
                            if (!army.Hero.CheckUnitAbility(UnitAbility.ReadonlyPortableForge, -1) || !army.PortableForgeActive) {
                                return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.RegionDoesntBelongToUs;
                            }
                        } else {
                            return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.RegionDoesntBelongToUs;
                        }
                    }
                }
            }
        }
        if (unit.Garrison != null) {
            city = (object)unit.Garrison as City;
            if (city != null) {
                // In a besieged city, every cost must be EmpireMoney. With costs [EmpireMoney,
                // another resource], the loop returns the siege result at the second entry.
                if (city.BesiegingEmpireIndex >= 0) {
                    onlyEmpireMoney = true;
                    for (index = 0; index < costs.Length; index++) {
                        onlyEmpireMoney &= costs[index].ResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney;
                        if (!onlyEmpireMoney) {
                            return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.GarrisonCityIsUnderSiege;
                        }
                    }
                }
            } else {
                garrisonArmy = (object)unit.Garrison as Army;
                if (garrisonArmy != null) {
                    // Being locked is checked before being in an encounter, so an army in both
                    // states reports locked.
                    if (garrisonArmy.IsLocked) {
                        return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.GarrisonArmyIsLocked;
                    }
                    if (garrisonArmy.IsInEncounter) {
                        return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.GarrisonArmyIsInEncounter;
                    }
                }
            }
        }
        return DepartmentOfDefense.CheckRetrofitPrerequisitesResult.Ok;
    }
    /// <summary>
    /// Only the first available design with the same Model is compared. The given design is
    /// outdated when its revision is lower, for example revision 2 against 3. With no matching
    /// model it is not outdated.
    /// </summary>
    public bool CheckWhetherUnitDesignIsOutdated(UnitDesign unitDesign) {
        foreach (UnitDesign availableUnitDesign in ((IUnitDesignDatabase)this).GetAvailableUnitDesignsAsEnumerable()) {
            if (availableUnitDesign.Model == unitDesign.Model) {
                return unitDesign.ModelRevision < availableUnitDesign.ModelRevision;
            }
        }
        return false;
    }
    public bool CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(UnitDesign unitDesign) {
        return CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(unitDesign.UnitBodyDefinition, unitDesign.UnitEquipmentSet);
    }
    /// <summary>
    /// Null arguments throw, and a body without an equipment set logs and fails. If either slot
    /// array is null, they match only when both are null. Otherwise, slots must match by name
    /// position by position and the lengths must be equal.
    /// </summary>
    public bool CheckWhetherUnitDesignMatchUnitBodyEquipmentSet(UnitBodyDefinition unitBodyDefinition, UnitEquipmentSet unitEquipmentSet) {
        if (unitBodyDefinition == null) {
            throw new System.ArgumentNullException("unitBodyDefinition");
        }
        if (unitEquipmentSet == null) {
            throw new System.ArgumentNullException("unitEquipmentSet");
        }
        if (unitBodyDefinition.UnitEquipmentSet == null) {
            Cyrotor.Diagnostics.LogError("The unit body has no unit equipment set.");
            return false;
        }
        if (unitEquipmentSet.Slots == null || unitBodyDefinition.UnitEquipmentSet.Slots == null) {
            return unitBodyDefinition.UnitEquipmentSet.Slots == unitEquipmentSet.Slots;
        }
        for (int index = 0; index < unitBodyDefinition.UnitEquipmentSet.Slots.Length; index++) {
            if (index >= unitEquipmentSet.Slots.Length || unitEquipmentSet.Slots[index].Name != unitBodyDefinition.UnitEquipmentSet.Slots[index].Name) {
                return false;
            }
        }
        // This length check catches a longer equipment set: body slots [A, B] against set slots
        // [A, B, C] pass the loop but fail here.
        return unitBodyDefinition.UnitEquipmentSet.Slots.Length == unitEquipmentSet.Slots.Length;
    }
    /// <summary>
    /// Fills each empty slot of the new set with the item from the same-named default slot. This is
    /// skipped when another slot holding that item in the default set is already filled in the new
    /// set. When applied, every slot holding that item in the default set is filled at the same
    /// index in the new set.
    /// </summary>
    public void GenerateUnitEquipmentDefault(UnitEquipmentSet defaultEquipmentSet, UnitEquipmentSet newEquipmentSet) {
        Cyrotor.StaticString itemName;
        UnitEquipmentSet.Slot defaultSlot;
        bool canApplyDefault;
        int otherIndex, slotIndex;
        for (int index = 0; index < newEquipmentSet.Slots.Length; index += 1) {
            itemName = newEquipmentSet.Slots[index].ItemName;
            if (!Cyrotor.StaticString.IsNullOrEmpty(itemName)) {
                continue;
            }
            // The lambda captures index, so it looks up the default slot named like the current
            // new slot.
            defaultSlot = System.Linq.Enumerable.FirstOrDefault<UnitEquipmentSet.Slot>(defaultEquipmentSet.Slots, new System.Func<UnitEquipmentSet.Slot, bool>((UnitEquipmentSet.Slot match) => {
                return match.Name == newEquipmentSet.Slots[index].Name;
            } ));
            if (!Cyrotor.StaticString.IsNullOrEmpty(defaultSlot.ItemName)) {
                itemName = defaultSlot.ItemName;
                canApplyDefault = true;
                // Indices are shared between both arrays here. For example, default [X, X, Y]
                // against new [empty, Z, empty]: slot 0 is skipped because slot 1 also defaults to
                // X and is filled, while slot 2 receives Y.
                for (otherIndex = 0; otherIndex < defaultEquipmentSet.Slots.Length; otherIndex++) {
                    if (otherIndex == index) {
                        continue;
                    }
                    if (defaultEquipmentSet.Slots[otherIndex].ItemName == itemName && otherIndex < newEquipmentSet.Slots.Length && !Cyrotor.StaticString.IsNullOrEmpty(newEquipmentSet.Slots[otherIndex].ItemName)) {
                        canApplyDefault = false;
                        break;
                    }
                }
                if (canApplyDefault) {
                    // Only indices that exist in the new set are written, so a shorter new set is
                    // never indexed past its end.
                    for (slotIndex = 0; slotIndex < defaultEquipmentSet.Slots.Length; slotIndex++) {
                        if (defaultEquipmentSet.Slots[slotIndex].ItemName == itemName && slotIndex < newEquipmentSet.Slots.Length) {
                            newEquipmentSet.Slots[slotIndex].ItemName = itemName;
                        }
                    }
                }
            }
        }
    }
}
