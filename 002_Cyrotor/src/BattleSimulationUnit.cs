/*
 * Wraps one unit's simulation object for the length of a battle: it holds the unit's actions,
 * states, target, targeting weights and pathfinding data, and records every change it makes as
 * report instructions for others to read. Property and descriptor writes go through
 * SetPropertyBaseValue, AddDescriptor and RemoveDescriptor, which update the simulation and then
 * add, merge or cancel entries in ReportInstructions, while CriticalInstructions keeps only the
 * latest value per property and the latest position. Each round is expected to start with
 * OnRoundBegin, which clears per-round state and recomputes ground distances through Spread.
 * UpdateSimulation, called from OnRoundEnd, replays the recorded property changes back into the
 * simulation. SetPosition ties the tile to altitude, district bonus and, when a downloadable
 * content package is shared, terrain battle descriptors.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities.Maps;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serves as its own pathfinding context provider: GenerateContext builds the context from this
/// unit's properties, tags and encounter mode.
/// </summary>
[Diagnostics.Tag("Battle")]
public class BattleSimulationUnit : SimulationObjectWrapper, IPathfindingContextProvider
{
    /// <summary>
    /// Actions added with the Additive application method; actions added with Override go to
    /// BattleActionsOverride instead.
    /// </summary>
    public readonly List<BattleActionUnit> BattleActions = new List<BattleActionUnit>();
    public readonly List<BattleActionGround> BattleActionsGround = new List<BattleActionGround>();
    /// <summary>
    /// Filled by AddBattleAction with the Override method and emptied entry by entry by
    /// RemoveBattleAttack with the same method.
    /// </summary>
    public readonly List<BattleActionUnit> BattleActionsOverride = new List<BattleActionUnit>();
    /// <summary>
    /// Pending changes to report for this unit; several methods merge into or cancel entries
    /// already here instead of always appending.
    /// </summary>
    public readonly List<IUnitReportInstruction> ReportInstructions = new List<IUnitReportInstruction>();
    /// <summary>
    /// Holds at most one position instruction and one property instruction per property name, each
    /// overwritten with the latest value.
    /// </summary>
    public readonly List<IUnitReportInstruction> CriticalInstructions = new List<IUnitReportInstruction>();
    /// <summary>
    /// Half-width in tiles of the area around the unit; Spread offsets the area origin by -4, -4
    /// and the row length becomes 4 * 2 = 8.
    /// </summary>
    protected readonly int RangeToComputeDistanceToPosition = 4;

    public IBattleUnitState UnitAction;
    public List<IBattleUnitState> UnitStates;

    protected List<BattleTargetingUnitBehaviorWeight> battleTargetingUnitBehaviorWeights;
    /// <summary>
    /// When this list is non-empty it fully replaces the additive list returned by
    /// BattleTargetingUnitBehaviorWeights.
    /// </summary>
    protected List<BattleTargetingUnitBehaviorWeight> battleTargetingUnitBehaviorWeightsOverride;
    /// <summary>
    /// Rebuilt by Spread() so its origin sits RangeToComputeDistanceToPosition tiles back on both
    /// axes from the unit, in the contender's orientation.
    /// </summary>
    protected WorldTransform distanceByGroundAreaWorldTransform;
    protected int distanceToPositionRowLength;

    private readonly StaticString battleDescriptorsLayerName = new StaticString("BattleDescriptors");
    private readonly IDownloadableContentService downloadableContentService;
    private readonly GridMap<sbyte> elevationMap;
    private readonly IPathfindingService pathfindingService;
    private readonly IDatabase<SimulationDescriptor> simulationDescriptorDatabase;
    private readonly IDatabase<TerrainTypeMapping> terrainTypeMappingDatabase;
    private readonly Unit unit;
    private readonly IWorldPositionningService worldPositionningService;
    /// <summary>
    /// One entry per battle zone position, seeded at Mathf.Infinity in the constructor; indices
    /// found by TryGetDistanceToPosition point into this list.
    /// </summary>
    private List<DistanceToPosition> distanceToPositions;
    private WorldPosition position;
    /// <summary>
    /// Created lazily by GenerateContext; RefreshPathfindingContext and
    /// RefreshPathfindingContextMovementPoints do nothing while it is still null.
    /// </summary>
    private PathfindingContext pathfindingContext;

    public BattleSimulationUnit(SimulationObject simulationObject, BattleSimulationArmy battleSimulationArmy, Unit unit, WorldAtlas worldAtlas, BattleZone battleZone, BattleContender contender) : base(simulationObject)
    {
        // The army, unit, its design and the world atlas are required and rejected with
        // ArgumentNullException; battleZone and contender are used without a check.
        if (battleSimulationArmy == null)
        {
            throw new ArgumentNullException("battleSimulationArmy");
        }

        if (unit == null)
        {
            throw new ArgumentNullException("unit");
        }

        if (unit.UnitDesign == null)
        {
            throw new ArgumentNullException("unit.UnitDesign", string.Format("The UnitDesign of unit {0} is null", unit.Name));
        }

        if (worldAtlas == null)
        {
            throw new ArgumentNullException("worldAtlas");
        }

        this.BattleSimulationArmy = battleSimulationArmy;

        this.unit = unit;

        // The relief map is read as signed bytes; SetPosition takes the altitude of a tile from
        // it.
        elevationMap = worldAtlas.GetMap(WorldAtlas.Maps.Relief) as GridMap<sbyte>;
        Diagnostics.Assert(elevationMap != null);

        battleTargetingUnitBehaviorWeights = new List<BattleTargetingUnitBehaviorWeight>();
        battleTargetingUnitBehaviorWeightsOverride = new List<BattleTargetingUnitBehaviorWeight>();

        // With a range of 4 this gives 8.
        distanceToPositionRowLength = this.RangeToComputeDistanceToPosition * 2;
        this.distanceToPositions = new List<DistanceToPosition>();
        // Every position of the battle zone gets an entry, so the distance table covers the whole
        // zone rather than only the area around the unit.
        foreach (WorldPosition worldPosition in battleZone.GetWorldPositions())
        {
            this.distanceToPositions.Add(new DistanceToPosition(worldPosition, Mathf.Infinity));
        }

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null && gameService.Game != null && gameService.Game.Services != null);

        // From here each missing service or database ends the constructor early, so every field
        // assigned after that point, such as UnitStates or WorldParameters, stays unassigned.
        this.downloadableContentService = Services.GetService<IDownloadableContentService>();
        if (this.downloadableContentService == null)
        {
            Diagnostics.Assert("Downloadable Content Service should not be 'null'.");
            return;
        }

        this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        if (this.pathfindingService == null)
        {
            Diagnostics.Assert("Invalid null path finding service.");
            return;
        }

        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        if (this.worldPositionningService == null)
        {
            Diagnostics.Assert("World positionning service should not be 'null'.");
            return;
        }

        this.WorldParameters = this.worldPositionningService.World.WorldParameters;

        this.UnitStates = new List<IBattleUnitState>();

        this.Contender = contender;

        // Current and wanted strategies start equal, so RefreshTargetingStrategy rebuilds nothing
        // until TargetingStrategyWanted is changed.
        StaticString strategy = this.BattleSimulationArmy.ArmyBattleTargetingStrategy;
        this.TargetingStrategyCurrent = strategy;
        this.TargetingStrategyWanted = strategy;

        this.BattleEffectContexts = new List<BattleEffectContext>();

        this.Attackers = new List<BattleSimulationUnit>();
        this.Targeters = new List<BattleSimulationUnit>();

        this.AvailableTargets = new List<UnitAvailableTarget>();
        // The set of target types this unit may pick comes from its unit, through
        // EncounterUnit.GetAvailableTargetTypes.
        this.AvailableTargetFlags = EncounterUnit.GetAvailableTargetTypes(this.unit);

        terrainTypeMappingDatabase = Databases.GetDatabase<TerrainTypeMapping>();
        if (terrainTypeMappingDatabase == null)
        {
            Diagnostics.Assert("Terrain Type Mapping Database should not be 'null'.");
            return;
        }

        simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        if (simulationDescriptorDatabase == null)
        {
            Diagnostics.Assert("Simulation Descriptor Database should not be 'null'.");
            return;
        }
    }

    /// <summary>
    /// Raised by SetPosition after the altitude and tile bonus have been written, with the position
    /// before and after the move.
    /// </summary>
    public delegate void PositionUpdateHandler(BattleSimulationUnit sender, WorldPosition oldPosition, WorldPosition newPosition);

    public PositionUpdateHandler PositionUpdate;

    public List<BattleSimulationUnit> Attackers { get; private set; }

    public List<UnitAvailableTarget> AvailableTargets { get; private set; }

    public EncounterUnit.TargetType AvailableTargetFlags { get; private set; }

    public BattleSimulationArmy BattleSimulationArmy { get; internal set; }

    public List<BattleTargetingUnitBehaviorWeight> BattleTargetingUnitBehaviorWeights
    {
        // For example, with two additive weights and one override weight, only the override weight
        // is returned; with no override weights the additive list is returned.
        get { return (this.battleTargetingUnitBehaviorWeightsOverride.Count <= 0) ? battleTargetingUnitBehaviorWeights : battleTargetingUnitBehaviorWeightsOverride; }
    }

    public BattleContender Contender { get; internal set; }

    public List<BattleEffectContext> BattleEffectContexts { get; private set; }

    public bool CanPlayBattleRound
    {
        // The property is rounded before the comparison, so 0.6 counts as allowed and 0.4 does
        // not.
        get { return Mathf.RoundToInt(GetCurrentPropertyValue(SimulationProperties.CanPlayBattleRound)) > 0; }
    }

    public GridMap<sbyte> ElevationMap
    {
        get { return this.elevationMap; }
    }

    public bool HasPerformedDeath { get; set; }

    public bool HasUnitStates
    {
        // Counts every state, main or not; HasUnitMainStates looks only for states flagged
        // IsMainState.
        get { return (this.UnitStates.Count > 0); }
    }

    public bool HasUnitMainStates
    {
        get
        {
            // Returns on the first main state found and false when UnitStates is empty.
            for (int i = 0; i < this.UnitStates.Count; i++)
            {
                if (this.UnitStates[i].IsMainState)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Set by AddUnitState when an action state arrives, cleared by ClearUnitStates, and recomputed
    /// by RemoveUnitState.
    /// </summary>
    public bool HasUnitActions { get; private set; }

    public bool HasComputedMainStates { get; set; }

    public bool IsAttacking
    {
        get
        {
            for (int i = 0; i < this.UnitStates.Count; i++)
            {
                // Any attack state counts, whether or not it is flagged as an action.
                if (this.UnitStates[i] as BattleUnitState_Attack != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool IsComputingMainStates { get; set; }

    public bool IsDead
    {
        // A health of float.Epsilon or less counts as dead, so tiny positive leftovers from
        // arithmetic are treated as zero.
        get { return GetCurrentPropertyValue(SimulationProperties.Health) <= float.Epsilon; }
    }

    public bool IsDefending
    {
        get
        {
            for (int i = 0; i < this.UnitStates.Count; i++)
            {
                // Unlike IsAttacking, a defense state only counts when it is also flagged as an
                // action.
                if (this.UnitStates[i].IsAction && this.UnitStates[i] as BattleUnitState_Defense != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool IsTraversable
    {
        // A unit can be passed through exactly when it is dead.
        get { return this.IsDead; }
    }

    public int NumberOfMindControllerOnMe
    {
        // Each controller adds to the counter property; the rounded count above zero makes
        // IsMindControlled true, which flips group checks in GetUnitFlags and IsAlliedWith.
        get { return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.MindControlCounter)); }
    }

    public bool IsMindControlled
    {
        get { return NumberOfMindControllerOnMe > 0; }
    }

    public WorldOrientation Orientation { get; set;}

    public WorldPosition Position
    {
        // Changed only through SetPosition, which also updates altitude, tile bonus and
        // instructions.
        get { return this.position; }
    }

    public bool IsBattleSimulated { get; set; }

    public BattleSimulationTarget Target { get; private set; }

    public StaticString TargetingStrategyCurrent { get; set; }

    public StaticString TargetingStrategyWanted { get; set; }

    public List<BattleSimulationUnit> Targeters { get; set; }

    public XmlNamedReference UnitBodyDefinitionReference
    {
        get { return this.unit.UnitDesign.UnitBodyDefinitionReference; }
    }

    public Unit Unit
    {
        get { return this.unit; }
    }

    /// <summary>
    /// Gets the identifier of the associated unit.
    /// </summary>
    public GameEntityGUID UnitGUID
    {
        get
        {
            Diagnostics.Assert(this.unit != null);
            return unit.GUID;
        }
    }

    public int UnitRoundRank { get; set; }

    public WorldParameters WorldParameters { get; private set; }

    public void AddAttacker(BattleSimulationUnit attacker)
    {
        // Duplicate attackers are ignored; the list is emptied by OnRoundBegin.
        if (!this.Attackers.Contains(attacker))
        {
            this.Attackers.Add(attacker);
        }
    }

    public void AddAvailableTarget(BattleSimulationUnit target, UnitAvailableTarget.TargetAccessibilityType accessibilityType)
    {
        // A target is listed once per GUID; a second call only lowers its accessibility when the
        // new value is smaller and then returns without a report instruction.
        for (int i = 0; i < this.AvailableTargets.Count; i++)
        {
            if (this.AvailableTargets[i].TargetGUID == target.UnitGUID)
            {
                // Lower enum values win, so a target seen first with a higher accessibility value
                // and later with a lower one keeps the lower one.
                if (this.AvailableTargets[i].AccessibilityType > accessibilityType)
                {
                    this.AvailableTargets[i].AccessibilityType = accessibilityType;
                }
                return;
            }
        }

        // Only a newly listed target produces an add instruction for the report.
        UnitAvailableTarget newTarget = new UnitAvailableTarget(target.UnitGUID, accessibilityType);
        AvailableTargets.Add(newTarget);
        UnitAddAvailableTargetInstruction unitReportInstruction = new UnitAddAvailableTargetInstruction(this.UnitGUID, newTarget);
        this.ReportInstructions.Add(unitReportInstruction);
    }

    public void AddBattleAction(BattleActionUnit battleUnitAction, BattleEffect.BattleEffectApplicationMethod applicationMethod)
    {
        if (battleUnitAction == null)
        {
            throw new ArgumentNullException("battleUnitAction");
        }

        // Any method other than Additive or Override is logged and the action is dropped.
        switch (applicationMethod)
        {
            case BattleEffect.BattleEffectApplicationMethod.Additive:
                Diagnostics.Assert(this.BattleActions != null);
                this.BattleActions.Add(battleUnitAction);
                break;
            case BattleEffect.BattleEffectApplicationMethod.Override:
                Diagnostics.Assert(this.BattleActionsOverride != null);
                this.BattleActionsOverride.Add(battleUnitAction);
                break;
            default:
                Diagnostics.LogError("Unknown application method {0}.", applicationMethod);
                break;
        }
    }

    public void AddBattleAction(BattleActionUnit[] battleUnitActions)
    {
        if (battleUnitActions == null)
        {
            throw new ArgumentNullException("battleUnitActions");
        }

        // Every action in the array is added as Additive; none goes to the override list.
        for (int i = 0; i < battleUnitActions.Length; i++)
        {
            BattleActionUnit battleActionUnit = battleUnitActions[i];
            this.AddBattleAction(battleActionUnit, BattleEffect.BattleEffectApplicationMethod.Additive);
        }
    }

    public void AddBattleActionGround(BattleActionGround battleActionGround)
    {
        if (battleActionGround == null)
        {
            throw new ArgumentNullException("battleActionGround");
        }
        
        Diagnostics.Assert(this.BattleActionsGround != null);
        this.BattleActionsGround.Add(battleActionGround);
    }

    public void AddBattleTargetingUnitBehaviorWeight(BattleTargetingUnitBehaviorWeight battleTargetingUnitBehaviorWeight, BattleEffect.BattleEffectApplicationMethod applicationMethod)
    {
        Diagnostics.Assert(this.battleTargetingUnitBehaviorWeights != null);
        Diagnostics.Assert(this.battleTargetingUnitBehaviorWeightsOverride != null);

        switch (applicationMethod)
        {
            case BattleEffect.BattleEffectApplicationMethod.Additive:
                // Duplicates are skipped in both lists, so adding the same weight twice has no
                // extra effect.
                if (!this.battleTargetingUnitBehaviorWeights.Contains(battleTargetingUnitBehaviorWeight))
                {
                    this.battleTargetingUnitBehaviorWeights.Add(battleTargetingUnitBehaviorWeight);
                }
                break;
            case BattleEffect.BattleEffectApplicationMethod.Override:
                if (!this.battleTargetingUnitBehaviorWeightsOverride.Contains(battleTargetingUnitBehaviorWeight))
                {
                    this.battleTargetingUnitBehaviorWeightsOverride.Add(battleTargetingUnitBehaviorWeight);
                }
                break;
            default:
                Diagnostics.LogError("Unsupported application method.");
                break;
        }
    }

    public void AddDescriptor(SimulationDescriptor descriptor, bool silentInstruction, List<IUnitReportInstruction> instructionsList = null)
    {
        // The descriptor is applied first and the simulation refreshed, so the pathfinding context
        // sees the new capacities and movement values.
        base.AddDescriptor(descriptor, false);

        this.Refresh(true);
        this.RefreshPathfindingContext();

        // While the battle is simulated, the caller's list is ignored and ReportInstructions is
        // always used.
        if (instructionsList == null || this.IsBattleSimulated)
        {
            instructionsList = this.ReportInstructions;
        }

        Diagnostics.Assert(instructionsList != null);
        // A pending Remove of the same descriptor cancels out: that instruction is dropped and no
        // Add is recorded, so remove-then-add reports nothing.
        for (int i = 0; i < instructionsList.Count; i++)
        {
            IUnitReportInstruction instruction = instructionsList[i];
            if (instruction is SimulationDescriptorChangeInstruction)
            {
                SimulationDescriptorChangeInstruction change = instruction as SimulationDescriptorChangeInstruction;
                if (change.DescriptorReference == descriptor.Name && change.InstructionAction == SimulationDescriptorChangeInstruction.Action.Remove)
                {
                    instructionsList.RemoveAt(i);
                    return;
                }
            }
        }

        // Without a pending Remove, one Add instruction naming the descriptor is appended.
        var addDescriptorInstruction = new SimulationDescriptorChangeInstruction(this.UnitGUID, silentInstruction);
        addDescriptorInstruction.DescriptorReference = new SimulationDescriptorReference(descriptor.Name);
        addDescriptorInstruction.InstructionAction = SimulationDescriptorChangeInstruction.Action.Add;
        instructionsList.Add(addDescriptorInstruction);
    }

    public void AddBattleEffectContext(BattleEffectContext battleEffect)
    {
        // A null context is ignored.
        if (battleEffect == null)
        {
            return;
        }

        // Subscribing only when the context is new keeps the finished handler from being attached
        // twice.
        if (!this.BattleEffectContexts.Contains(battleEffect))
        {
            this.BattleEffectContexts.Add(battleEffect);
            // When the context finishes, BattleEffectContext_Finished removes it from the list and
            // unsubscribes.
            battleEffect.BattleEffectContextFinished += BattleEffectContext_Finished;
        }
    }

    public void AddTargeter(BattleSimulationUnit targeter)
    {
        // Duplicate targeters are ignored; OnRoundBegin empties this list each round.
        if (!this.Targeters.Contains(targeter))
        {
            this.Targeters.Add(targeter);
        }
    }

    public void AddUnitState(IBattleUnitState stateToAdd)
    {
        // States are not deduplicated; the same state added twice appears twice.
        this.UnitStates.Add(stateToAdd);

        if (stateToAdd.IsAction)
        {
            this.HasUnitActions = true;
        }
    }

    public bool CanPerformNewAttack()
    {
        // Both counters are rounded; for example 1 attack done of 2 allows another attack, 2 of 2
        // does not. OnRoundBegin resets the done counter to zero.
        int attackPerRoundDone = Mathf.RoundToInt(GetPropertyValue(SimulationProperties.AttackPerRoundDone));
        int attackPerRound = Mathf.RoundToInt(GetPropertyValue(SimulationProperties.AttackPerRound));

        return (attackPerRoundDone < attackPerRound);
    }

    public bool CanCounter()
    {
        // Truncation means a value of 0.9 counts as no counter.
        int canCounter = (int)Math.Truncate(GetPropertyValue(SimulationProperties.CanCounter));
        return (canCounter > 0);
    }

    public void ClearAvailableTargets()
    {
        this.AvailableTargets.Clear();
    }

    public void ClearUnitStates()
    {
        this.UnitStates.Clear();
        this.HasUnitActions = false;
    }

    public PathfindingContext GenerateContext()
    {
        // The same context object is kept and returned on every call, so capacities added below
        // stay on it across calls.
        if (this.pathfindingContext == null)
        {
            this.pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, this);
        }

        // During the FrozenWaterTile global tag, any unit whose design lacks the seafaring tag
        // gains the FrozenWater movement capacity.
        if (SimulationGlobal.GlobalTagsContains("FrozenWaterTile") && !this.Unit.UnitDesign.Tags.Contains(DownloadableContent16.TagSeafaring))
        {
            this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.FrozenWater);
        }

        float currentMovementLeft = this.GetCurrentPropertyValue(SimulationProperties.BattleMovement);
        float battleMaximumMovement = this.GetCurrentPropertyValue(SimulationProperties.BattleMaximumMovement);
        // The ratio is movement left over maximum, for example 3 of 6 gives 0.5; a maximum of zero
        // gives 0 instead of a division by zero.
        float movementRatio =  (battleMaximumMovement > 0f) ? (currentMovementLeft / battleMaximumMovement) : 0f;
        
        this.pathfindingContext.RefreshProperties(movementRatio, battleMaximumMovement, false, false, battleMaximumMovement, battleMaximumMovement);

        // Units tagged as ice walkers gain the frozen river capacity only while the Winter global
        // tag is set.
        if (SimulationGlobal.GlobalTagsContains("Winter") && base.SimulationObject.Tags.Contains("MovementCapacityIceWalker"))
        {
            this.pathfindingContext.AddMovementCapacity(PathfindingMovementCapacity.FrozenRiverSurfer);
        }

        // A land encounter removes the water capacity and a naval encounter removes the ground
        // capacity; any other mode leaves capacities as they are.
        switch (this.Unit.PathfindingContextMode)
        {
            case PathfindingContextMode.Encounter:
                this.pathfindingContext.RemoveMovementCapacity(PathfindingMovementCapacity.Water);
                break;
            case PathfindingContextMode.NavalEncounter:
                this.pathfindingContext.RemoveMovementCapacity(PathfindingMovementCapacity.Ground);
                break;
        }

        return this.pathfindingContext;
    }

    public float GetCurrentPropertyValue(string propertyName)
    {
        // Reads the value straight from the base wrapper, with no further adjustment.
        float propertyValue = base.GetPropertyValue(propertyName);
        return propertyValue;
    }

    public float GetDistanceByGround(WorldPosition position)
    {
        // The sentinel is returned when the table is missing or the position lies outside the
        // battle zone; a zone tile that Spread never reached keeps Mathf.Infinity instead.
        if (this.distanceToPositions == null)
        {
            return 2147483647.0f;
        }

        for (int i = 0; i < this.distanceToPositions.Count; i++)
        {
            if (position == this.distanceToPositions[i].WorldPosition)
            {
                return this.distanceToPositions[i].Distance;
            }
        }

        // Large values to discriminate the position but allow the sum of two distances
        // without reaching the limit of a signed 32 bits integer.
        return 2147483647.0f;
    }

    public bool TryGetDistanceToPosition(WorldPosition position, out int distanceToPositionindex)
    {
        // Linear scan over all zone positions; the index is valid for distanceToPositions and is
        // -1 when the position is not in the zone.
        for (int i = 0; i < this.distanceToPositions.Count; i++)
        {
            if (this.distanceToPositions[i].WorldPosition == position)
            {
                distanceToPositionindex = i;
                return true;
            }
        }

        distanceToPositionindex = -1;
        return false;
    }

    public IBattleUnitState GetUnitActionByType(Type actionType)
    {
        // Returns the first state whose type is the given type or derives from it; later matches
        // are ignored.
        for (int i = 0; i < this.UnitStates.Count; i++)
        {
            if (actionType.IsAssignableFrom(this.UnitStates[i].GetType()))
            {
                return this.UnitStates[i];
            }
        }

        return null;
    }

    public BattleEffects.TargetFlags GetUnitFlags(BattleSimulationUnit referenceUnit, BattleSimulationTarget[] targets)
    {
        if (referenceUnit == null)
        {
            throw new ArgumentNullException("referenceUnit");
        }

        // The flags start from All and are only ever widened with OR, one relation bit chosen from
        // each pair below.
        BattleEffects.TargetFlags flags = BattleEffects.TargetFlags.All;
        Diagnostics.Assert(
            referenceUnit.BattleSimulationArmy != null && this.BattleSimulationArmy != null, 
            "referenceUnit.BattleSimulationArmy != null && this.BattleSimulationArmy != null");

        // A mind-controlled reference unit is treated as an enemy even when its army is in the
        // same group as this one.
        if (referenceUnit.BattleSimulationArmy.Group == this.BattleSimulationArmy.Group && !referenceUnit.IsMindControlled)
        {
            flags |= BattleEffects.TargetFlags.SameGroup;
        }
        else
        {
            flags |= BattleEffects.TargetFlags.EnemyGroup;
        }

        SimulationDescriptor classDescriptor = GetDescriptorFromType("UnitClass");
        SimulationDescriptor classDescriptorReference = referenceUnit.GetDescriptorFromType("UnitClass");
        // Both units must have a unit class descriptor and those descriptors must compare equal; a
        // unit without one never gets SameClass.
        if (classDescriptor != null && classDescriptorReference != null && classDescriptor == classDescriptorReference)
        {
            flags |= BattleEffects.TargetFlags.SameClass;
        }

        // Target is set when any entry of targets points to a unit with this unit's GUID; entries
        // targeting a position are skipped.
        if (targets != null && Array.Exists(targets, delegate(BattleSimulationTarget target) { return target.Unit != null && target.Unit.UnitGUID == this.UnitGUID; }))
        {
            flags |= BattleEffects.TargetFlags.Target;
        }

        // The unit itself is flagged as the initiator when it is also the reference unit.
        if (this.UnitGUID == referenceUnit.UnitGUID)
        {
            flags |= BattleEffects.TargetFlags.Initiator;
        }

        if (this.IsDead)
        {
            flags |= BattleEffects.TargetFlags.Dead;
        }
        else
        {
            flags |= BattleEffects.TargetFlags.Alive;
        }

        return flags;
    }

    public BattleSimulationTarget GetUnitTarget()
    {
        // An attack state's target wins over everything else.
        BattleUnitState_Attack battleUnitStateAttack = this.GetUnitActionByType(typeof(BattleUnitState_Attack)) as BattleUnitState_Attack;
        if (battleUnitStateAttack != null)
        {
            return battleUnitStateAttack.Target;
        }

        BattleUnitState_Defense battleUnitStateDefense = this.GetUnitActionByType(typeof(BattleUnitState_Defense)) as BattleUnitState_Defense;
        if (battleUnitStateDefense != null)
        {
            // A defending unit answering strike-backs targets the attacker of the first
            // strike-back, wrapped in a new target object.
            if (battleUnitStateDefense.StrikeBacks != null && battleUnitStateDefense.StrikeBacks.Count >= 1)
            {
                Diagnostics.Assert(battleUnitStateDefense.StrikeBacks[0].Attack != null);
                Diagnostics.Assert(battleUnitStateDefense.StrikeBacks[0].Attack.Unit != null);
                return new BattleSimulationTarget(battleUnitStateDefense.StrikeBacks[0].Attack.Unit);
            }

            return this.Target;
        }

        // Without attack or defense states, the target stored by SetTarget is returned, which is
        // null after OnRoundBegin until one is set.
        return this.Target;
    }

    public BattleEffectContext GetContextFromBattleEffect(BattleEffect battleEffect)
    {
        // Contexts are matched by effect name, so the first context with that name is returned.
        for (int i = 0; i < BattleEffectContexts.Count; i++)
        {
            if (BattleEffectContexts[i].BattleEffectName == battleEffect.Name)
            {
                return BattleEffectContexts[i];
            }
        }
        return null;
    }

    public WorldPosition GetPreferredPositionToAttackUnit(BattleSimulationUnit target)
    {
        UnitTargetingIntention intention = this.Contender.GetTargetingIntentionByUnit(this.UnitGUID);
        // The secondary position is only used when the unit's intention targets this very unit and
        // its secondary intention aims at a position; otherwise WorldPosition.Invalid is returned.
        if (intention != null && intention.TargetingOnUnit && intention.TargetUnitGUID == target.UnitGUID && intention.SecondaryIntention != null && !intention.SecondaryIntention.TargetingOnUnit)
        {
            return intention.SecondaryIntention.TargetPosition;
        }

        return WorldPosition.Invalid;
    }

    public bool IsSubjectedToBattleEffect(BattleEffect battleEffect)
    {
        return GetContextFromBattleEffect(battleEffect) != null;
    }

    public void InterruptBattleAction(BattleAction battleAction, IInstructionContainer instructionContainer)
    {
        // Walks every effect of every effect group in the action and unfreezes the matching
        // context of this unit, skipping effects this unit is not subject to.
        for (int i = 0; i < battleAction.BattleEffects.Length; i++)
        {
            BattleEffects battleEffects = battleAction.BattleEffects[i];
            for (int j = 0; j < battleEffects.BattleEffectList.Length; j++)
            {
                BattleEffectContext context = GetContextFromBattleEffect(battleEffects.BattleEffectList[j]);
                if (context != null)
                {
                    UnfreezeBattleEffectContext(context, instructionContainer);
                }
            }
        }
    }

    public bool IsAlliedWith(BattleSimulationUnit unit)
    {
        // Mind control flips the result: a controlled unit counts units of other groups as allies
        // and its own group as foes. Only this unit's mind control is checked.
        if (this.IsMindControlled)
        {
            if (this.BattleSimulationArmy != null && unit.BattleSimulationArmy != null)
            {
                return this.BattleSimulationArmy.Group != unit.BattleSimulationArmy.Group;
            }
        }
        else
        {
            if (this.BattleSimulationArmy != null && unit.BattleSimulationArmy != null)
            {
                return this.BattleSimulationArmy.Group == unit.BattleSimulationArmy.Group;
            }
        }

        // A missing army on either side yields false.
        return false;
    }

    public void OnRoundBegin()
    {
        // Order matters: states and target are cleared first, the strategy may rebuild targeting
        // weights, Spread recomputes distances from the current position, and only then are
        // per-round counters zeroed.
        this.Target = null;
        this.ClearUnitStates();
        this.RefreshTargetingStrategy();
        this.Spread();
        this.Refresh(true);
        // Each reset goes through SetPropertyBaseValue, so it is also recorded as a silent report
        // instruction and a critical instruction.
        this.SetPropertyBaseValue(SimulationProperties.SpentBattleMovement, 0f, true);
        this.SetPropertyBaseValue(SimulationProperties.AttackPerRoundDone, 0f, true);
        this.SetPropertyBaseValue(SimulationProperties.AttackPerRoundTaken, 0f, true);
        // Runs after the counters are reset so the context reads movement values as they stand
        // after the reset.
        this.RefreshPathfindingContextMovementPoints();
        this.Attackers.Clear();
        this.Targeters.Clear();
        this.HasComputedMainStates = false;
    }

    public void OnRoundEnd()
    {
        // Replays the recorded property changes into the simulation at the end of the round.
        this.UpdateSimulation();
    }

    public void RefreshPathfindingContextMovementPoints()
    {
        // Does nothing before GenerateContext has created the context; the ratio uses the same
        // formula as GenerateContext.
        if (this.pathfindingContext != null)
        {
            float currentMovementLeft = this.GetCurrentPropertyValue(SimulationProperties.BattleMovement);
            float battleMaximumMovement = this.GetCurrentPropertyValue(SimulationProperties.BattleMaximumMovement);
            float movementRatio =  (battleMaximumMovement > 0f) ? (currentMovementLeft / battleMaximumMovement) : 0f;

            this.pathfindingContext.RefreshProperties(movementRatio, battleMaximumMovement, false, false, battleMaximumMovement, battleMaximumMovement);
        }
    }

    public void RefreshTargetingStrategy()
    {
        // Targeting weights are rebuilt only when the wanted strategy differs from the current
        // one.
        if (this.TargetingStrategyCurrent != this.TargetingStrategyWanted)
        {
            this.TargetingStrategyCurrent = this.TargetingStrategyWanted;
            this.UpdateBattleTargetingUnitBehaviorWeight();
        }
    }

    public void Release()
    {
        // Clears states and zeroes morale and altitude through SetPropertyBaseValue, which adds
        // instructions to the report.
        this.ClearUnitStates();
        this.ResetBattleMorale();
        this.ResetAltitude();
    }

    public void RemoveBattleActionGround(BattleActionGround battleActionGround)
    {
        this.BattleActionsGround.Remove(battleActionGround);
    }

    public void RemoveBattleAttack(BattleActionUnit battleUnitAction, BattleEffect.BattleEffectApplicationMethod applicationMethod)
    {
        // Any method other than Override removes from the additive list.
        if (applicationMethod == BattleEffect.BattleEffectApplicationMethod.Override)
        {
            this.BattleActionsOverride.Remove(battleUnitAction);
        }
        else
        {
            this.BattleActions.Remove(battleUnitAction);
        }
    }

    public void RemoveBattleTargetingUnitBehaviorWeight(BattleTargetingUnitBehaviorWeight battleTargetingUnitBehaviorWeight, BattleEffect.BattleEffectApplicationMethod applicationMethod)
    {
        Diagnostics.Assert(this.battleTargetingUnitBehaviorWeights != null);
        Diagnostics.Assert(this.battleTargetingUnitBehaviorWeightsOverride != null);

        switch (applicationMethod)
        {
            // Removing a weight that is not present leaves the list unchanged.
            case BattleEffect.BattleEffectApplicationMethod.Additive:
                this.battleTargetingUnitBehaviorWeights.Remove(battleTargetingUnitBehaviorWeight);
                break;
            case BattleEffect.BattleEffectApplicationMethod.Override:
                this.battleTargetingUnitBehaviorWeightsOverride.Remove(battleTargetingUnitBehaviorWeight);
                break;
            default:
                Diagnostics.LogError("Unsupported application method.");
                break;
        }
    }

    public void RemoveBattleEffectContext(BattleEffectContext battleEffect)
    {
        // The handler is detached even when the context was not in the list.
        this.BattleEffectContexts.Remove(battleEffect);
        battleEffect.BattleEffectContextFinished -= BattleEffectContext_Finished;
    }

    public void RemoveUnitState(IBattleUnitState stateToRemove)
    {
        const bool RecomputeForUnitStateDefense = true;

        // The action flag is only recomputed when the removed state was a defense state or an
        // action; removing any other state leaves HasUnitActions untouched.
        if (this.UnitStates.Remove(stateToRemove))
        {
            if (stateToRemove as BattleUnitState_Defense != null || stateToRemove.IsAction)
            {
                bool hasUnitActions = false;
                // The flag ends up true exactly when at least one remaining state is an action.
                for (int i = 0; i < this.UnitStates.Count; i++)
                {
                    if (this.UnitStates[i].IsAction)
                    {
                        hasUnitActions |= RecomputeForUnitStateDefense;
                    }
                }

                this.HasUnitActions = hasUnitActions;
            }
        }
    }

    public void RemoveDescriptor(SimulationDescriptor descriptor, bool silentInstruction, List<IUnitReportInstruction> instructionsList = null)
    {
        // The simulation is updated before the report, as in AddDescriptor.
        base.RemoveDescriptor(descriptor);

        this.Refresh(true);
        this.RefreshPathfindingContext();

        if (instructionsList == null || this.IsBattleSimulated)
        {
            instructionsList = this.ReportInstructions;
        }

        Diagnostics.Assert(instructionsList != null);
        // A pending Add of the same descriptor cancels out: it is dropped and no Remove is
        // recorded, so add-then-remove reports nothing.
        for (int i = 0; i < instructionsList.Count; i++)
        {
            IUnitReportInstruction instruction = instructionsList[i];
            if (instruction is SimulationDescriptorChangeInstruction)
            {
                SimulationDescriptorChangeInstruction change = instruction as SimulationDescriptorChangeInstruction;
                if (change.DescriptorReference == descriptor.Name && change.InstructionAction == SimulationDescriptorChangeInstruction.Action.Add)
                {
                    instructionsList.RemoveAt(i);
                    return;
                }
            }
        }

        var removeDescriptorInstruction = new SimulationDescriptorChangeInstruction(this.UnitGUID, silentInstruction);
        removeDescriptorInstruction.DescriptorReference = new SimulationDescriptorReference(descriptor.Name);
        removeDescriptorInstruction.InstructionAction = SimulationDescriptorChangeInstruction.Action.Remove;
        instructionsList.Add(removeDescriptorInstruction);
    }

    public void ResetBattleMorale(List<IUnitReportInstruction> instructionsList = null)
    {
        // Cumulated morale is zeroed before morale itself; both writes are non-silent report
        // instructions.
        SetPropertyBaseValue(SimulationProperties.BattleMoraleCumulated, 0f, false, instructionsList);
        SetPropertyBaseValue(SimulationProperties.BattleMorale, 0f, false, instructionsList);
    }

    public void ResetAltitude(List<IUnitReportInstruction> instructionsList = null)
    {
        SetPropertyBaseValue(SimulationProperties.Altitude, 0f, false, instructionsList);
    }

    public void SetPosition(WorldPosition value, List<IUnitReportInstruction> instructionsList = null)
    {
        // The old position is kept for terrain descriptor removal and for the PositionUpdate
        // event.
        WorldPosition oldPosition = this.position;

        // The field is updated before anything else, so the lookups below read the new tile.
        this.position = value;

        float oldAltitude = base.GetPropertyValue(SimulationProperties.Altitude);
        float tileBonus = base.GetPropertyValue(SimulationProperties.TileBonus);
        float newAltitude = oldAltitude;
        float newTileBonus = tileBonus;

        if (this.position.IsValid)
        {
            // Altitude is the relief map value of the new tile, and the tile bonus is the
            // BattleUnitBonus of the district there, or 0 outside a district.
            newAltitude = this.elevationMap.GetValue<sbyte>(this.position);
            Diagnostics.Assert(this.worldPositionningService != null);
            District district = this.worldPositionningService.GetDistrict(this.position);
            newTileBonus = (district == null) ? 0f : district.GetPropertyValue(SimulationProperties.BattleUnitBonus);

            // Terrain battle descriptors are swapped only while that content is shared: the old
            // tile's descriptors are removed, then the new tile's are added.
            if (this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
            {
                this.RemoveTerrainBattleDescriptors(oldPosition);
                this.AddTerrainBattleDescriptors();
            }
        }
        else
        {
            // An invalid position, such as leaving the battlefield, resets altitude and tile bonus
            // to zero.
            newAltitude = 0f;
            newTileBonus = 0f;
        }

        // Only values that actually change produce property writes and report instructions.
        if (oldAltitude != newAltitude)
        {
            SetPropertyBaseValue(SimulationProperties.Altitude, newAltitude, false, instructionsList);
        }
        if (tileBonus != newTileBonus)
        {
            SetPropertyBaseValue(SimulationProperties.TileBonus, newTileBonus, false, instructionsList);
        }

        this.OnPositionUpdate(oldPosition, this.position);

        Diagnostics.Assert(this.CriticalInstructions != null);
        // At most one position instruction is kept in CriticalInstructions; a later move
        // overwrites its position instead of adding another.
        UnitPositionChangeInstruction instruction = this.CriticalInstructions.Find(delegate (IUnitReportInstruction reportedInstruction)
        {
            return (reportedInstruction as UnitPositionChangeInstruction) != null;
        }) as UnitPositionChangeInstruction;

        if (instruction == null)
        {
            instruction = new UnitPositionChangeInstruction(this.UnitGUID);
            this.CriticalInstructions.Add(instruction);
        }

        instruction.Position = value;
    }

    public SimulationPropertyChangeInstruction SetPropertyBaseValue(StaticString propertyName, float value, bool silentInstruction, List<IUnitReportInstruction> instructionsList = null)
    {
        Diagnostics.Assert(base.SimulationObject != null);

        SimulationProperty simulationProperty = base.SimulationObject.GetProperty(propertyName);
        // Only sealed properties may be written here; other properties are rejected by the
        // assertion.
        Diagnostics.Assert(simulationProperty != null && simulationProperty.PropertyDescriptor != null && simulationProperty.PropertyDescriptor.IsSealed, "The property {0} must be a sealed property.", propertyName);

        // While the battle is simulated, changes always go to ReportInstructions, whatever list
        // the caller gave.
        if (instructionsList == null || this.IsBattleSimulated)
        {
            instructionsList = this.ReportInstructions;
        }

        Diagnostics.Assert(instructionsList != null);

        SimulationPropertyChangeInstruction instruction = null;
        // Changes to the same property merge into one instruction; its silent flag is the one
        // given when it was first created.
        instruction = instructionsList.Find(delegate (IUnitReportInstruction reportedInstruction)
        {
            return (reportedInstruction as SimulationPropertyChangeInstruction) != null && (reportedInstruction as SimulationPropertyChangeInstruction).PropertyName == propertyName;
        }) as SimulationPropertyChangeInstruction;

        if (instruction == null)
        {
            instruction = new SimulationPropertyChangeInstruction(this.UnitGUID, silentInstruction);
            instruction.PropertyName = propertyName;
            instructionsList.Add(instruction);
        }

        // Values are clamped to a matching Maximum property when one exists, for example 120 for
        // Health with MaximumHealth at 100 is stored as 100.
        StaticString maximumPropertyName = "Maximum" + propertyName;
        if (this.HasProperty(maximumPropertyName))
        {
            Diagnostics.Assert(base.SimulationObject != null);
            value = Mathf.Min(value, base.GetPropertyValue(maximumPropertyName));
        }

        Diagnostics.Assert(base.SimulationObject != null);
        base.SimulationObject.SetPropertyBaseValue(propertyName, value);

        // Refreshing before recording the value keeps derived properties current for later reads
        // in the same round.
        this.Refresh(true);

        instruction.Value = value;

        // The same value is mirrored into CriticalInstructions, which keeps only the latest value
        // per property.
        this.ReportSetPropertyBaseValueAsCriticalInstruction(propertyName, value);

        return instruction;
    }

    public void SetTargetingIntention(UnitTargetingIntention intention)
    {
        // The intention is stored on the contender, keyed by this unit's GUID, and read back by
        // GetPreferredPositionToAttackUnit.
        this.Contender.SetTargetingIntentionForUnit(this.UnitGUID, intention);
        UnitTargetingIntentionChangedInstruction unitTargetingIntentionChangedInstruction = new UnitTargetingIntentionChangedInstruction(this.UnitGUID, intention);
        this.ReportInstructions.Add(unitTargetingIntentionChangedInstruction);
    }

    /// <summary>
    /// Sets the <see cref="BattleSimulationUnit"/> targeted.
    /// </summary>
    /// <param name="target">An object that meets the requirements.</param>
    public void SetTarget(BattleSimulationTarget target)
    {
        // A duplicate is stored, so later changes to the caller's target object do not reach this
        // unit.
        this.Target = target.Duplicate();

        // Any earlier target change is dropped so the report holds one target instruction, for a
        // unit or for a fixed position.
        this.ReportInstructions.RemoveAll(delegate (IUnitReportInstruction match)
        {
            return match as UnitTargetChangeInstruction != null;
        });

        UnitTargetChangeInstruction unitTargetChangeInstruction = null;
        if (this.Target.Unit != null)
        {
            unitTargetChangeInstruction = new UnitTargetChangeInstruction(this.UnitGUID, this.Target.Unit.UnitGUID);
        }
        else
        {
            unitTargetChangeInstruction = new UnitTargetChangeInstruction(this.UnitGUID, this.Target.StaticPosition);
        }

        if (unitTargetChangeInstruction != null)
        {
            this.ReportInstructions.Add(unitTargetChangeInstruction);
        }
    }

    public void SetTarget(BattleSimulationUnit target, List<IUnitReportInstruction> instructionList = null)
    {
        if (target == null)
        {
            throw new ArgumentNullException();
        }

        // A fresh target object wraps the unit.
        this.Target = new BattleSimulationTarget(target);

        if (instructionList == null)
        {
            instructionList = this.ReportInstructions;
        }
        Diagnostics.Assert(this.ReportInstructions != null);

        // Earlier target changes are removed from ReportInstructions, while the new one is added
        // to instructionList, which is ReportInstructions when no list is given.
        this.ReportInstructions.RemoveAll(delegate (IUnitReportInstruction match)
        {
            return match as UnitTargetChangeInstruction != null;
        });

        var unitTargetChangeInstruction = new UnitTargetChangeInstruction(this.UnitGUID, target.UnitGUID);

        instructionList.Add(unitTargetChangeInstruction);
    }

    public void SetTarget(WorldPosition targetedPosition)
    {
        // Targeting a position removes earlier target changes and records one naming the position.
        this.Target = new BattleSimulationTarget(targetedPosition);

        Diagnostics.Assert(this.ReportInstructions != null);
        this.ReportInstructions.RemoveAll(delegate (IUnitReportInstruction match)
        {
            return match as UnitTargetChangeInstruction != null;
        });

        var unitTargetChangeInstruction = new UnitTargetChangeInstruction(this.UnitGUID, targetedPosition);
        this.ReportInstructions.Add(unitTargetChangeInstruction);
    }

    public void Spawn(WorldPosition spawnPosition)
    {
        // SetPosition runs first, so altitude, tile bonus, terrain descriptors and the critical
        // position instruction follow the spawn tile.
        this.SetPosition(spawnPosition);

        Diagnostics.Assert(this.ReportInstructions != null);
        // Only the latest spawn is reported: earlier spawn instructions are removed before the new
        // one is added.
        this.ReportInstructions.RemoveAll(delegate (IUnitReportInstruction reportedInstruction)
        {
            return reportedInstruction as UnitSpawnInstruction != null;
        });

        UnitSpawnInstruction instruction = new UnitSpawnInstruction(this.UnitGUID)
        {
            SpawnPosition = spawnPosition
        };
        this.ReportInstructions.Add(instruction);
    }

    public void Spread()
    {
        // This method compute the navigation distance of each position in a predefined area around its the unit to be used by various game processes.
        this.GenerateContext();

        // Defines the world transform containing the area to compute.
        var worldTransform = new WorldTransform(this.position, this.BattleSimulationArmy.Contender.WorldOrientation);
        // The area origin lies 4 tiles back on both axes from the unit, turned into world space
        // with the contender's orientation.
        WorldPosition localAreaStartPosition = worldTransform.LocalToWorld(new WorldPosition(-RangeToComputeDistanceToPosition, -RangeToComputeDistanceToPosition));
        this.distanceByGroundAreaWorldTransform = new WorldTransform(localAreaStartPosition, this.BattleSimulationArmy.Contender.WorldOrientation);

        // Update the distance for step in the area.
        Spread(this.position);
    }

    public void Spread(WorldPosition startPosition)
    {
        // Perform UCS from the start position.
        Stack<int> stack = new Stack<int>();

        int startPositionIndex;
        // A start position outside the battle zone leaves the table as it was.
        if (!this.TryGetDistanceToPosition(startPosition, out startPositionIndex))
        {
            return;
        }

        // The start tile costs zero. Every other tile is first reset to Mathf.Infinity,
        // so any finite path cost is lower and gets recorded.
        for (int i = 0; i < this.distanceToPositions.Count; i++)
        {
            this.distanceToPositions[i] = new DistanceToPosition(this.distanceToPositions[i].WorldPosition, Mathf.Infinity);
        }

        var startDistanceToPosition = new DistanceToPosition(startPosition, 0f);
        this.distanceToPositions[startPositionIndex] = startDistanceToPosition;

        // A stack is used rather than a priority queue, so a tile is pushed again each time a
        // cheaper cost reaches it and may be processed several times; each stored value only ever
        // decreases.
        stack.Push(startPositionIndex);

        while (stack.Count > 0)
        {
            int currentTileIndex = stack.Pop();
            DistanceToPosition currentDistance = this.distanceToPositions[currentTileIndex];

            // Neighbours outside the battle zone have no entry and are skipped.
            var neighbours = currentDistance.WorldPosition.GetNeighbours(this.WorldParameters);
            for (int neighbourIndex = 0; neighbourIndex < neighbours.Count; neighbourIndex++)
            {
                int neighbourPositionIndex;
                if (!this.TryGetDistanceToPosition(neighbours[neighbourIndex], out neighbourPositionIndex))
                {
                    continue;
                }

                var neighbourDistanceToPosition = new DistanceToPosition(this.distanceToPositions[neighbourPositionIndex].WorldPosition, this.distanceToPositions[neighbourPositionIndex].Distance);

                // Costs come from the pathfinding service with the unit's capacities, ignoring
                // armies, other empires' districts, diplomacy, encounter areas, fog of war, points
                // of interest and sieges.
                float transitionCost = this.pathfindingService.GetTransitionCost(
                    this.distanceToPositions[currentTileIndex].WorldPosition, 
                    neighbourDistanceToPosition.WorldPosition, 
                    this.pathfindingContext.MovementCapacities, 
                    PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);

                neighbourDistanceToPosition.Distance = this.distanceToPositions[currentTileIndex].Distance + transitionCost;
                // An infinite transition cost never improves on Mathf.Infinity, so unreachable
                // tiles keep it and are never pushed.
                if (neighbourDistanceToPosition.Distance < this.distanceToPositions[neighbourPositionIndex].Distance)
                {
                    // The struct is written back as a whole because list elements of a value type
                    // cannot be changed in place.
                    this.distanceToPositions[neighbourPositionIndex] = neighbourDistanceToPosition;
                    stack.Push(neighbourPositionIndex);
                }
            }
        }
    }

    public override string ToString()
    {
        Diagnostics.Assert(this.BattleSimulationArmy != null);
        // For example, group 1 and name Archer give "Army1.Archer.".
        return string.Format("Army{0}.{1}.", BattleSimulationArmy.Group, base.Name);
    }

    public void UpdateBattleTargetingUnitBehaviorWeight()
    {
        // Only the additive list is rebuilt; the override list is left untouched.
        this.battleTargetingUnitBehaviorWeights.Clear();

        IDatabase<BattleTargetingUnitBehaviorWeight> battleTargetingUnitBehaviorWeights = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>();
        Diagnostics.Assert(battleTargetingUnitBehaviorWeights != null);

        // A null current strategy falls back to the army's strategy.
        StaticString targetingStrategy = (this.TargetingStrategyCurrent == null) ? this.BattleSimulationArmy.ArmyBattleTargetingStrategy : this.TargetingStrategyCurrent;

        // Only weights whose strategy matches are kept; references missing from the database are
        // logged and skipped.
        foreach (XmlNamedReference battleTargetingUnitBehaviorWeightReference in this.GetBattleTargetingUnitBehaviorWeightsReferences())
        {
            BattleTargetingUnitBehaviorWeight battleTargetingUnitBehaviorWeight;
            if (battleTargetingUnitBehaviorWeights.TryGetValue(battleTargetingUnitBehaviorWeightReference, out battleTargetingUnitBehaviorWeight))
            {
                if (battleTargetingUnitBehaviorWeight.MatchStrategy(targetingStrategy))
                {
                    this.battleTargetingUnitBehaviorWeights.Add(battleTargetingUnitBehaviorWeight);
                }
            }
            else
            {
                Diagnostics.LogError("the unit {0} use the UnitBehaviorWeight {1}, but it doesn't exist.", this.UnitGUID, battleTargetingUnitBehaviorWeightReference.Name);
            }
        }
    }

    /// <summary>
    /// Without a list, ReportInstructions is replayed.
    /// </summary>
    public void UpdateSimulation(List<IUnitReportInstruction> instructionsList = null)
    {
        if (instructionsList == null)
        {
            instructionsList = this.ReportInstructions;
        }

        // Refreshing first lets the Maximum properties read below reflect current modifiers.
        this.Refresh(true);

        for (int index = 0; index < instructionsList.Count; ++index)
        {
            IUnitReportInstruction instruction = instructionsList[index];
            
            SimulationPropertyChangeInstruction changeInstruction = instruction as SimulationPropertyChangeInstruction;
            if (changeInstruction == null)
            {
                continue;
            }

            StaticString propertyName = changeInstruction.PropertyName;
            // Each recorded value is clamped again to its Maximum property, and the clamped value
            // is written back into the instruction as well as into the simulation.
            StaticString key = "Maximum" + propertyName;
            if (this.HasProperty(key))
            {
                Diagnostics.Assert(base.SimulationObject != null);
                changeInstruction.Value = Mathf.Min(changeInstruction.Value, base.SimulationObject.GetPropertyValue(key));
            }

            Diagnostics.Assert(base.SimulationObject != null);
            base.SimulationObject.SetPropertyBaseValue(propertyName, changeInstruction.Value);
        }

        // Refreshing again makes derived values follow the replayed base values.
        this.Refresh(true);
    }

    private void AddTerrainBattleDescriptors()
    {
        // Descriptors are added through the base class, so these changes produce no report
        // instructions.
        SimulationDescriptor[] terrainBattleDescriptors = this.GetBattleDescriptorsForTerrain(this.position);
        for (int index = 0; index < terrainBattleDescriptors.Length; ++index)
        {
            base.AddDescriptor(terrainBattleDescriptors[index], false);
        }
    }

    private SimulationDescriptor[] GetBattleDescriptorsForTerrain(WorldPosition worldPosition)
    {
        var battleDescriptors = new List<SimulationDescriptor>();

        // The tile's terrain type is turned into a mapping name, and the mapping is looked up in
        // the terrain type mapping database.
        byte terrainType = worldPositionningService.GetTerrainType(worldPosition);
        StaticString terrainTypeMappingName = worldPositionningService.GetTerrainTypeMappingName(terrainType);

        TerrainTypeMapping terrainTypeMapping = null;
        if (terrainTypeMappingDatabase.TryGetValue(terrainTypeMappingName, out terrainTypeMapping))
        {
            // Only layers named BattleDescriptors are used; each sample's value is looked up in
            // the simulation descriptor database and unknown values are skipped.
            for (int i = 0; i < terrainTypeMapping.Layers.Length; i++)
            {
                SimulationLayer simulationLayer = terrainTypeMapping.Layers[i];
                bool databaseValue = !StaticString.IsNullOrEmpty(simulationLayer.Name) && simulationLayer.Name.Equals(this.battleDescriptorsLayerName);
                
                if (databaseValue)
                {
                    SimulationDescriptor simulationDescriptor = null;
                    for (int j = 0; j < simulationLayer.Samples.Length; j++)
                    {
                        if (this.simulationDescriptorDatabase.TryGetValue(simulationLayer.Samples[j].Value, out simulationDescriptor))
                        {
                            battleDescriptors.Add(simulationDescriptor);
                        }
                    }
                }
            }
        }

        // An empty array results when the mapping is unknown or has no matching layer.
        return battleDescriptors.ToArray();
    }

    /// <summary>
    /// As an iterator, this runs only while the caller enumerates it, so the error logs below
    /// appear during UpdateBattleTargetingUnitBehaviorWeight.
    /// </summary>
    private IEnumerable<XmlNamedReference> GetBattleTargetingUnitBehaviorWeightsReferences()
    {
        // From Unit Body!
        UnitBodyDefinition unitBodyDefinition = this.unit.UnitDesign.UnitBodyDefinition;
        if (unitBodyDefinition != null && unitBodyDefinition.UnitBodyBattleParameters != null)
        {
            if (unitBodyDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences != null && unitBodyDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences.Length > 0)
            {
                // The unit body's references come first; a body without parameters or without
                // references only logs an error, and ability references still follow.
                for (int battleTargetingUnitBehaviorWeightsIndex = 0; battleTargetingUnitBehaviorWeightsIndex < unitBodyDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences.Length; battleTargetingUnitBehaviorWeightsIndex++)
                {
                    yield return unitBodyDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences[battleTargetingUnitBehaviorWeightsIndex];
                }
            }
            else
            {
                Diagnostics.LogError("the unit {0} doesn't have any UnitBehaviorWeight.", this.UnitGUID);
            }
        }
        else
        {
            Diagnostics.LogError("the unit {0} from unit body {1} doesn't have any UnitBodyBattleParameters.", this.UnitGUID, this.UnitBodyDefinitionReference);
        }

        // From UnitAbility!
        UnitAbilityReference[] unitAbilityReferences = this.unit.GetAbilities();
        Diagnostics.Assert(unitAbilityReferences != null);

        IDatabase<UnitAbility> unitAbilityDatabase = Databases.GetDatabase<UnitAbility>();
        for (int abilityIndex = 0; abilityIndex < unitAbilityReferences.Length; abilityIndex++)
        {
            UnitAbility unitAbility = null;
            int level = unitAbilityReferences[abilityIndex].Level;
            if (!unitAbilityDatabase.TryGetValue(unitAbilityReferences[abilityIndex].Name, out unitAbility))
            {
                continue;
            }

            Diagnostics.Assert(unitAbility != null);
            if (unitAbility.BattleTargetingUnitBehaviorWeightsReferences != null)
            {
                for (int battleTargetingUnitBehaviorWeightsIndex = 0; battleTargetingUnitBehaviorWeightsIndex < unitAbility.BattleTargetingUnitBehaviorWeightsReferences.Length; ++battleTargetingUnitBehaviorWeightsIndex)
                {
                    yield return unitAbility.BattleTargetingUnitBehaviorWeightsReferences[battleTargetingUnitBehaviorWeightsIndex];
                }
            }
            
            // The level must index AbilityLevels, for example level 2 of three levels uses
            // AbilityLevels[2] while level 3 is skipped.
            if (unitAbility.AbilityLevels != null && level >= 0 && level < unitAbility.AbilityLevels.Length)
            {
                UnitAbility.UnitAbilityLevelDefinition unitAbilityLevelDefinition = unitAbility.AbilityLevels[level];
                Diagnostics.Assert(unitAbilityLevelDefinition != null);

                if (unitAbilityLevelDefinition.BattleTargetingUnitBehaviorWeightsReferences != null)
                {
                    for (int battleTargetingUnitBehaviorWeightsIndex = 0; battleTargetingUnitBehaviorWeightsIndex < unitAbilityLevelDefinition.BattleTargetingUnitBehaviorWeightsReferences.Length; ++battleTargetingUnitBehaviorWeightsIndex)
                    {
                        yield return unitAbilityLevelDefinition.BattleTargetingUnitBehaviorWeightsReferences[battleTargetingUnitBehaviorWeightsIndex];
                    }
                }
            }
        }
    }

    private void OnPositionUpdate(WorldPosition oldPosition, WorldPosition newPosition)
    {
        // Subscribers are called with this unit as sender.
        if (this.PositionUpdate != null)
        {
            this.PositionUpdate(this, oldPosition, newPosition);
        }
    }

    private void RefreshPathfindingContext()
    {
        if (this.pathfindingContext != null)
        {
            // Capacities are recomputed from this unit before the movement points, so descriptor
            // changes reach pathfinding.
            this.pathfindingContext.RefreshMovementCapacity(this);
            this.RefreshPathfindingContextMovementPoints();
        }
    }

    private void RemoveTerrainBattleDescriptors(WorldPosition oldPosition)
    {
        // When the unit stayed on the same tile, nothing is removed.
        if (oldPosition == this.position)
        {
            return;
        }

        SimulationDescriptor[] terrainBattleDescriptors = this.GetBattleDescriptorsForTerrain(oldPosition);
        for (int index = 0; index < terrainBattleDescriptors.Length; ++index)
        {
            // Removal goes through the base class, so, like the additions, it is not reported.
            base.RemoveDescriptor(terrainBattleDescriptors[index]);
        }
    }

    private void ReportSetPropertyBaseValueAsCriticalInstruction(StaticString propertyName, float value)
    {
        Diagnostics.Assert(this.CriticalInstructions != null);

        SimulationPropertyChangeInstruction instruction = null;
        // One silent critical instruction per property, created once and then overwritten with
        // each new value.
        instruction = this.CriticalInstructions.Find(delegate (IUnitReportInstruction reportedInstruction)
        {
            return reportedInstruction as SimulationPropertyChangeInstruction != null && (reportedInstruction as SimulationPropertyChangeInstruction).PropertyName == propertyName;
        }) as SimulationPropertyChangeInstruction;

        if (instruction == null)
        {
            instruction = new SimulationPropertyChangeInstruction(this.UnitGUID, true);
            instruction.PropertyName = propertyName;
            this.CriticalInstructions.Add(instruction);
        }

        instruction.Value = value;
    }

    private void UnfreezeBattleEffectContext(BattleEffectContext context, IInstructionContainer instructionContainer)
    {
        // A null context is ignored; otherwise it is unfrozen with the given instruction
        // container.
        if (context != null)
        {
            context.SetIsFrozen(false, instructionContainer);
        }
    }

    private void BattleEffectContext_Finished(object sender, EventArgs args)
    {
        // Only BattleEffectContext senders are handled; the context is removed and its handler
        // detached, so a finished effect no longer matches in GetContextFromBattleEffect.
        if (sender is BattleEffectContext)
        {
            BattleEffectContext battleEffectContext = sender as BattleEffectContext;
            this.RemoveBattleEffectContext(battleEffectContext);
        }
    }

    /// <summary>
    /// A tile paired with its ground travel cost from the last Spread start; Mathf.Infinity marks
    /// tiles not reached.
    /// </summary>
    public struct DistanceToPosition
    {
        public WorldPosition WorldPosition;
        public float Distance;

        public DistanceToPosition(WorldPosition position, float distance)
        {
            this.WorldPosition = position;
            this.Distance = distance;
        }
    }
}
