/*
 * Wraps one garrison game entity for the length of an encounter. The constructor resolves the
 * entity by GUID through Initialize, registers the garrison with the encounter, picks the default
 * targeting strategy, wraps each unit in an EncounterUnit and relays their spawn events. During
 * battle, round reports enter through AnalyseRoundReport: contender instructions change the
 * strategy or reinforcement priority, and unit reports go to the matching EncounterUnit, whose
 * active battle actions are then reported back as events. OnRoundUpdate and OnRoundEnd fan out to
 * every unit, TakeSnapShot appends a per-round record, and Dispose detaches units and releases the
 * garrison from the encounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Contender : IDisposable, IVisibilityArea
{
    /// <summary>
    /// Kept as one delegate instance so Dispose can unsubscribe exactly what the constructor
    /// subscribed on each unit.
    /// </summary>
    protected EventHandler<EncounterUnitSpawnEventArgs> encounterUnitSpawnEventHandler = null;
    /// <summary>
    /// Latest state per battle action name; written only by ReportBattleAction and read by
    /// TryGetBattleActionUserState.
    /// </summary>
    private readonly Dictionary<StaticString, BattleAction.State> battleActionStates;
    private Encounter encounter;
    private List<ContenderSnapShot> contenderSnapShots;
    /// <summary>
    /// Set in Initialize as the game entity cast to SimulationObjectWrapper, so it is null when the
    /// entity is not one; HasEnoughActionPoint depends on it.
    /// </summary>
    private SimulationObjectWrapper wrapper;
    /// <summary>
    /// Backing delegates for the explicit events below; each is null while nobody subscribes, so
    /// every raise site checks for null first.
    /// </summary>
    private EventHandler<BattleActionStateChangeEventArgs> battleActionStateChange;
    private EventHandler<BattleTargetingStrategyChangeEventArgs> battleTargetingStrategyChange;
    private EventHandler<BattleReinforcementPriorityChangeEventArgs> battleReinforcementPriorityChange;
    private EventHandler<EncounterUnitSpawnEventArgs> encounterUnitSpawn;

    /// <summary>
    /// Order matters here: Initialize must fill GameEntity, Garrison, WorldPositionable and wrapper
    /// before the garrison is used. Initialize is virtual and called from this constructor, so an
    /// override runs before any derived constructor body.
    /// </summary>
    public Contender(GameEntityGUID guid, byte group, bool isReinforcement, Encounter encounter)
    {
        this.battleActionStates = new Dictionary<StaticString, BattleAction.State>();
        Diagnostics.Assert(guid.IsValid);
        this.GUID = guid;
        this.Group = group;
        this.encounter = encounter;
        this.Initialize(guid);
        Diagnostics.Assert(this.GameEntity != null);
        Diagnostics.Assert(this.Garrison != null);
        Diagnostics.Assert(this.WorldPositionable != null);

        Diagnostics.Assert(this.wrapper != null);
        // Links the garrison to this encounter; Dispose(true) undoes it by passing null.
        this.Garrison.JoinEncounterAsContender(encounter);
        this.Empire = this.Garrison.Empire;

        // Initializing targeting strategies.
        this.BattleTargetingStrategy = new List<StaticString>();
        // The false argument is passed through unchanged; the result is asserted non-null, then
        // read as an array of strategies.
        var battleTargetingStrategyDatabase = Databases.GetDatabase<BattleTargetingStrategy>(false);
        Diagnostics.Assert(battleTargetingStrategyDatabase != null);
        var battleTargetingStrategies = battleTargetingStrategyDatabase.GetValues();
        // With an empty database the list stays empty and Strategy stays unset.
        if (battleTargetingStrategies.Length > 0)
        {
            bool hasDefaultStrategy = false;
            foreach (var battleTargetingStrategy in battleTargetingStrategies)
            {
                // Only the first default strategy becomes Strategy; later defaults are logged as
                // errors but are still added to the list.
                if (battleTargetingStrategy.IsDefaultStrategy)
                {
                    if (hasDefaultStrategy)
                    {
                        Diagnostics.LogError("There can only be one default strategy. Please check BattleTargetingStrategy.xml");
                    }
                    else
                    {
                        this.Strategy = battleTargetingStrategy.Name;
                        hasDefaultStrategy = true;
                    }
                }

                this.BattleTargetingStrategy.Add(battleTargetingStrategy.Name);
            }

            // Fallback when no entry is flagged default: with strategies A and B, neither default,
            // Strategy becomes A.
            if (!hasDefaultStrategy)
            {
                Diagnostics.LogError("There isn't any default strategy. Please check BattleTargetingStrategy.xml");
                this.Strategy = battleTargetingStrategies[0].Name;
            }
        }

        this.EncounterUnits = new List<EncounterUnit>();
        // Vision range and height are rounded with Mathf.RoundToInt, so a range of 3.6 becomes 4.
        foreach (Unit unit in this.Garrison.Units)
        {
            EncounterUnits.Add(new EncounterUnit(
                                        unit, 
                                        this,
                                        Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.VisionRange)),
                                        Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.VisionHeight))));
        }

        // Subscribed after all units exist; a unit's spawn event reaches
        // EncounterUnit_EncounterUnitSpawn, which re-raises it with this contender as sender.
        this.encounterUnitSpawnEventHandler = new EventHandler<EncounterUnitSpawnEventArgs>(EncounterUnit_EncounterUnitSpawn);
        foreach (EncounterUnit encounterUnit in this.EncounterUnits)
        {
            encounterUnit.EncounterUnitSpawn += this.encounterUnitSpawnEventHandler;
        }

        // Starts true on construction; nothing in this class sets it back to false.
        this.VisibilityDirty = true;
        this.TargetingIntention = new ContenderTargetingIntentions();
        this.contenderSnapShots = new List<ContenderSnapShot>();

        this.IsTakingPartInBattle = true;
        // A ranking of -1 means none assigned yet; IsMainContender is simply the inverse of
        // isReinforcement.
        this.ReinforcementRanking = -1;
        this.IsMainContender = !isReinforcement;
        this.NewUndeadUnitGUIDs = new List<GameEntityGUID>();
    }

    // Typed events
    public event EventHandler<BattleActionStateChangeEventArgs> BattleActionStateChange
    {
        // Explicit accessors keep subscribers in private fields so the class can null-check and
        // invoke them directly; Delegate.Combine and Delegate.Remove return new delegates rather
        // than changing the old one.
        add
        {
            this.battleActionStateChange = (EventHandler<BattleActionStateChangeEventArgs>)Delegate.Combine(this.battleActionStateChange, value);
        }
        remove
        {
            this.battleActionStateChange = (EventHandler<BattleActionStateChangeEventArgs>)Delegate.Remove(this.battleActionStateChange, value);
        }
    }

    public event EventHandler<BattleTargetingStrategyChangeEventArgs> BattleTargetingStrategyChange
    {
        add
        {
            this.battleTargetingStrategyChange = (EventHandler<BattleTargetingStrategyChangeEventArgs>)Delegate.Combine(this.battleTargetingStrategyChange, value);
        }
        remove
        {
            this.battleTargetingStrategyChange = (EventHandler<BattleTargetingStrategyChangeEventArgs>)Delegate.Remove(this.battleTargetingStrategyChange, value);
        }
    }

    public event EventHandler<BattleReinforcementPriorityChangeEventArgs> BattleReinforcementPriorityChange
    {
        add
        {
            this.battleReinforcementPriorityChange = (EventHandler<BattleReinforcementPriorityChangeEventArgs>)Delegate.Combine(this.battleReinforcementPriorityChange, value);
        }
        remove
        {
            this.battleReinforcementPriorityChange = (EventHandler<BattleReinforcementPriorityChangeEventArgs>)Delegate.Remove(this.battleReinforcementPriorityChange, value);
        }
    }

    public event EventHandler<EncounterUnitSpawnEventArgs> EncounterUnitSpawn
    {
        add
        {
            this.encounterUnitSpawn = (EventHandler<EncounterUnitSpawnEventArgs>)Delegate.Combine(this.encounterUnitSpawn, value);
        }
        remove
        {
            this.encounterUnitSpawn = (EventHandler<EncounterUnitSpawnEventArgs>)Delegate.Remove(this.encounterUnitSpawn, value);
        }
    }

    /// <summary>
    /// The finalizer runs Dispose(false), which skips unit unsubscription and garrison release but
    /// still clears the references.
    /// </summary>
    ~Contender()
    {
        this.Dispose(false);
    }

    public List<StaticString> BattleTargetingStrategy { get; private set; }

    public ContenderState ContenderState { get; set; }

    public EncounterOptionChoice ContenderEncounterOptionChoice { get; set; }

    // Player specific data gathered at the end of the encounter.
    public ContenderGains Gains { get; set; }

    public Deployment Deployment { get; set; }

    public Encounter Encounter
    {
        get { return this.encounter; }
    }

    /// <summary>
    /// Group 0 is the attacking side; any other group value, such as 1, gives false.
    /// </summary>
    public bool IsAttacking
    {
        get { return this.Group == 0; }
    }

    /// <summary>
    /// False for any garrison that is not an Army, and when Garrison is null.
    /// </summary>
    public bool IsPrivateers
    {
        get
        {
            if (this.Garrison != null && this.Garrison is Army)
            {
                var army = this.Garrison as Army;
                return army.IsPrivateers;
            }
            return false;
        }
    }

    public bool IsRetreating { get; set; }

    public ContenderTargetingIntentions TargetingIntention { get; private set; }

    /// <summary>
    /// Being a struct, Gains is returned as a copy, so changing one field means building or copying
    /// a ContenderGains value and assigning it back to the property.
    /// </summary>
    public struct ContenderGains
    {
        public float ExperiencePerUnit;
        public float EmpirePoints;
        public float Dust;
        public float Cadavers;
        public int UndeadUnits;
        public int CadaverBoostersGained;
        public float SiegePointsGained;
        public int IndustryStockpilesGained;

        public ContenderGains(
            float experiencePerUnit,
            float empirePoints,
            float dust,
            float cadavers,
            int undeadUnits,
            int cadaverBoostersGained,
            float siegePointsGained,
            int industryStockpilesGained)
        {
            this.ExperiencePerUnit = experiencePerUnit;
            this.EmpirePoints = empirePoints;
            this.Dust = dust;
            this.Cadavers = cadavers;
            this.UndeadUnits = undeadUnits;
            this.CadaverBoostersGained = cadaverBoostersGained;
            this.SiegePointsGained = siegePointsGained;
            this.IndustryStockpilesGained = industryStockpilesGained;
        }
    }

    public List<ContenderSnapShot> ContenderSnapShots
    {
        get { return this.contenderSnapShots; }
    }

    public Empire Empire { get; private set; }

    /// <summary>
    /// True in the two round states RoundInProgress and ReadyForNextRound; every other state gives
    /// false.
    /// </summary>
    public bool IsInARound
    {
        get
        {
            return this.ContenderState == ContenderState.RoundInProgress || this.ContenderState == ContenderState.ReadyForNextRound;
        }
    }

    public List<EncounterUnit> EncounterUnits { get; private set; }

    public IGameEntity GameEntity { get; private set; }

    public IGarrison Garrison { get; protected set; }

    public GameEntityGUID GUID { get; private set; }

    public byte Group { get; private set; }

    public bool CanTakePartInBattle { get; set; }

    public bool IsMainContender { get; set; }

    public bool IsTakingPartInBattle { get; set; }

    public StaticString ReinforcementPriorityUnitBodyDefinitionReference { get; private set; }

    public int ReinforcementRanking { get; set; }

    public StaticString Strategy { get; private set; }

    public int DeadParasitesCount { get; set; }
    public int UndeadUnitsToCreateCount { get; set; }
    public List<GameEntityGUID> NewUndeadUnitGUIDs { get; private set; }
    public bool VisibilityDirty { get; set; }

    /// <summary>
    /// Iterated lazily: it yields nothing when there is no encounter (including after Dispose) or
    /// when the battle has ended or the encounter is invalid; otherwise it yields every battle zone
    /// position.
    /// </summary>
    public IEnumerable<WorldPosition> VisibleWorldPositions
    {
        get
        {
            if (this.encounter == null)
            {
                yield break;
            }

            switch (this.encounter.EncounterState)
            {
                case EncounterState.BattleHasEnded:
                case EncounterState.Invalid:
                    yield break;
                default:
                    break;
            }

            Diagnostics.Assert(this.encounter.BattleZone != null);
            foreach (WorldPosition worldPosition in this.encounter.BattleZone.GetWorldPositions())
            {
                yield return worldPosition;
            }
        }
    }

    /// <summary>
    /// Always Public, whatever the encounter state.
    /// </summary>
    public VisibilityController.VisibilityAccessibility VisibilityAccessibilityLevel
    {
        get
        {
            return VisibilityController.VisibilityAccessibility.Public;
        }
    }

    /// <summary>
    /// Undefined until a Deployment is assigned; after that it follows the deployment area's
    /// forward direction.
    /// </summary>
    public WorldOrientation WorldOrientation
    {
        get 
        {
            if (this.Deployment == null)
            {
                return WorldOrientation.Undefined;
            }

            return this.Deployment.DeploymentArea.Forward;
        }
    }

    public WorldPosition WorldPosition
    {
        // Reads through WorldPositionable, which Initialize sets and Dispose clears.
        get { return this.WorldPositionable.WorldPosition; }
    }

    public IWorldPositionable WorldPositionable { get; private set; }

    /// <summary>
    /// Contender-level instructions are processed before unit reports, so a strategy change in a
    /// round is applied before that round's unit actions are reported.
    /// </summary>
    public void AnalyseRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        if (roundContenderReport == null)
        {
            throw new ArgumentNullException("roundContenderReport");
        }

        this.AnalyseContenderRoundReport(roundIndex, roundContenderReport);
        this.AnalyseUnitRoundReport(roundIndex, roundContenderReport);
    }

    public void AnalyseContenderRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        Diagnostics.Assert(roundContenderReport.Instructions != null);

        // Each instruction is tested against both instruction types independently; instructions of
        // any other type are ignored.
        for (int i = 0; i < roundContenderReport.Instructions.Count; i++)
        {
            IContenderReportInstruction iContenderReportInstruction = roundContenderReport.Instructions[i];
            BattleTargetingStrategyChangeInstruction battleTargetingStrategyChangeInstruction = iContenderReportInstruction as BattleTargetingStrategyChangeInstruction;
            if (battleTargetingStrategyChangeInstruction != null)
            {
                Diagnostics.Assert(!StaticString.IsNullOrEmpty(battleTargetingStrategyChangeInstruction.StrategyName));
                this.ReportStrategyChange(battleTargetingStrategyChangeInstruction.StrategyName);
            }

            BattleReinforcementPriorityChangeInstruction battleReinforcementPriorityChangeInstruction = iContenderReportInstruction as BattleReinforcementPriorityChangeInstruction;
            if (battleReinforcementPriorityChangeInstruction != null)
            {
                // The reference is stored before the event fires, so handlers reading the property
                // see the new value.
                this.ReinforcementPriorityUnitBodyDefinitionReference = battleReinforcementPriorityChangeInstruction.PriorityUnitBodyDefinitionReference;
                this.ReportReinforcementPriorityChange(this.ReinforcementPriorityUnitBodyDefinitionReference, BattleReinforcementPriorityChangeEventArgs.State.Applied);
            }
        }
    }

    /// <summary>
    /// Each unit report is matched to an EncounterUnit by unit GUID; an unmatched report is logged
    /// and skipped. After a unit analyses its report, every active battle action it holds is passed
    /// to ReportBattleAction, so BattleActionStateChange fires for each one even when its state did
    /// not change.
    /// </summary>
    public void AnalyseUnitRoundReport(int roundIndex, RoundContenderReport roundContenderReport)
    {
        Diagnostics.Assert(roundContenderReport.RoundUnitReports != null);

        for (int i = 0; i < roundContenderReport.RoundUnitReports.Count; i++)
        {
            RoundUnitReport roundUnitReport = roundContenderReport.RoundUnitReports[i];
            EncounterUnit encounterUnit = this.EncounterUnits.FirstOrDefault((EncounterUnit searchUnit) => { return searchUnit.Unit.GUID == roundUnitReport.UnitGUID; });
            if (encounterUnit == null)
            {
                Diagnostics.LogError("Can't find unit with GUID {0}.", new object[] { roundUnitReport.UnitGUID.ToString() });
            }
            else
            {
                encounterUnit.AnalyseRoundReport(roundIndex, roundUnitReport);

                for (int j = 0; j < encounterUnit.ActiveBattleActions.Count; ++j)
                {
                    ActiveBattleAction battleAction = encounterUnit.ActiveBattleActions[j];
                    this.ReportBattleAction(battleAction.BattleActionName, battleAction.BattleActionState);
                }
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Relays a unit's spawn event to this contender's own subscribers, replacing the sender with
    /// this contender.
    /// </summary>
    public void EncounterUnit_EncounterUnitSpawn(object sender, EncounterUnitSpawnEventArgs args)
    {
        if (this.encounterUnitSpawn != null)
        {
            this.encounterUnitSpawn(this, args);
        }
    }

    /// <summary>
    /// Compares the cost against remaining points, maximum minus spent: with a maximum of 3 and 2
    /// spent, a cost of 1 returns true and a cost of 1.5 returns false. Throws when there is no
    /// wrapper, including after Dispose.
    /// </summary>
    public bool HasEnoughActionPoint(float actionCost)
    {
        if (this.wrapper == null)
        {
            throw new InvalidOperationException();
        }

        float maximumNumberOfActionPoints = this.wrapper.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
        float actionPointsSpent = this.wrapper.GetPropertyValue(SimulationProperties.ActionPointsSpent);

        return actionCost <= maximumNumberOfActionPoints - actionPointsSpent;
    }

    /// <summary>
    /// Fans out to each unit in list order; the same applies to OnRoundUpdate below.
    /// </summary>
    public void OnRoundEnd()
    {
        for (int i = 0; i < this.EncounterUnits.Count; i++)
        {
            this.EncounterUnits[i].OnRoundEnd();
        }
    }

    public void OnRoundUpdate()
    {
        for (int i = 0; i < this.EncounterUnits.Count; i++)
        {
            this.EncounterUnits[i].OnRoundUpdate();
        }
    }

    /// <summary>
    /// An empty or null name throws. A new name is added as Available and then immediately
    /// overwritten, so the stored value is always the state passed in; the event fires on every
    /// call.
    /// </summary>
    public void ReportBattleAction(StaticString battleActionUserName, BattleAction.State state)
    {
        if (StaticString.IsNullOrEmpty(battleActionUserName))
        {
            throw new ArgumentNullException("battleActionUserName");
        }

        Diagnostics.Assert(this.battleActionStates != null);

        if (this.battleActionStates.ContainsKey(battleActionUserName) == false)
        {
            this.battleActionStates.Add(battleActionUserName, BattleAction.State.Available);
        }

        this.battleActionStates[battleActionUserName] = state;                

        if (this.battleActionStateChange != null)
        {
            this.battleActionStateChange(this, new BattleActionStateChangeEventArgs(this, battleActionUserName, state));
        }
    }

    /// <summary>
    /// The intention is recorded even when no unit of this contender has the GUID; only the first
    /// matching unit is told about the change, along with the optional opportunity targets.
    /// </summary>
    public void SetTargetingIntentionForUnit(GameEntityGUID unitGUID, UnitTargetingIntention intention, List<GameEntityGUID> availableOpportunityTargets = null)
    {
        this.TargetingIntention.SetTargetingIntentionForUnit(unitGUID, intention);

        EncounterUnit unit = null;
        for (int i = 0; i < this.EncounterUnits.Count; i++)
        {
            EncounterUnit encounterUnit = this.EncounterUnits[i];
            if (encounterUnit.Unit.GUID == unitGUID)
            {
                unit = encounterUnit;
                break;
            }
        }

        if (unit != null)
        {
            unit.OnTargetingIntentionChanged(intention, availableOpportunityTargets);
        }
    }

    public UnitTargetingIntention GetTargetingInstructionByUnit(GameEntityGUID unitGUID)
    {
        return this.TargetingIntention.GetTargetingIntentionByUnit(unitGUID);
    }

    /// <summary>
    /// Needs Deployment assigned first. Each unit takes the position of the deployment entry with
    /// its GUID; a unit with no entry gets WorldPosition.Invalid.
    /// </summary>
    public void SetReadyForBattle()
    {
        Diagnostics.Assert(this.Deployment != null && this.Deployment.UnitDeployment != null);
        Diagnostics.Assert(this.EncounterUnits != null);

        for (int i = 0; i < this.EncounterUnits.Count; i++)
        {
            EncounterUnit encounterUnit = this.EncounterUnits[i];
            Diagnostics.Assert(encounterUnit != null && encounterUnit.Unit != null);
            UnitDeployment unitDeployment = Array.Find(this.Deployment.UnitDeployment, delegate(UnitDeployment deployment)
            {
                return deployment != null && deployment.UnitGUID == encounterUnit.Unit.GUID;
            });
            encounterUnit.WorldPosition = unitDeployment != null ? unitDeployment.WorldPosition : WorldPosition.Invalid;
        }
    }

    /// <summary>
    /// Only raises the event; it does not store the reference, which AnalyseContenderRoundReport
    /// does before calling it.
    /// </summary>
    public void ReportReinforcementPriorityChange(StaticString reinforcementPriorityUnitBodyDefinitionReference, BattleReinforcementPriorityChangeEventArgs.State state)
    {
        if (reinforcementPriorityUnitBodyDefinitionReference == null)
        {
            throw new ArgumentNullException("reinforcementPriorityUnitBodyDefinitionReference");
        }

        if (this.battleReinforcementPriorityChange != null)
        {
            this.battleReinforcementPriorityChange(this, new BattleReinforcementPriorityChangeEventArgs(this, reinforcementPriorityUnitBodyDefinitionReference, state));
        }
    }

    /// <summary>
    /// Strategy is replaced before the event fires, so handlers see the new value on the contender
    /// and the previous one in the args.
    /// </summary>
    public void ReportStrategyChange(StaticString strategy)
    {
        if (StaticString.IsNullOrEmpty(strategy))
        {
            throw new ArgumentNullException("strategy");
        }

        StaticString oldStrategy = this.Strategy;
        this.Strategy = strategy;
        if (this.battleTargetingStrategyChange != null)
        {
            this.battleTargetingStrategyChange(this, new BattleTargetingStrategyChangeEventArgs(this, oldStrategy, strategy));
        }
    }

    /// <summary>
    /// Appends one snapshot; phase and round come from the encounter argument, not the stored
    /// field. Regular units are captured in EncounterUnits order, then each GUID in
    /// NewUndeadUnitGUIDs is resolved through the entity repository. The list is read but not
    /// cleared here, so the same undead units appear again in later snapshots until something else
    /// clears it.
    /// </summary>
    public void TakeSnapShot(Encounter encounter)
    {
        ContenderSnapShot contenderSnapShot = new ContenderSnapShot();
        contenderSnapShot.ContenderGUID = this.GUID;
        contenderSnapShot.Group = this.Group;
        contenderSnapShot.EmpireIndex = this.Empire.Index;
        contenderSnapShot.LocalizedName = this.Garrison.LocalizedName;
        contenderSnapShot.Phase = encounter.BattlePhaseIndex;
        contenderSnapShot.Round = encounter.BattleRoundIndex;
        contenderSnapShot.IsPrivateers = false;
        var army = this.Garrison as Army;
        if (army != null)
        {
            contenderSnapShot.IsPrivateers = army.IsPrivateers;
        }

        contenderSnapShot.UnitSnapShots = new List<UnitSnapShot>();
        for (int i = 0; i < this.EncounterUnits.Count; i++)
        {
            contenderSnapShot.UnitSnapShots.Add(this.EncounterUnits[i].CreateUnitSnapShot(contenderSnapShot));
        }

        // When there are no new undead units, the snapshot's NewUndeadUnitGUIDs is never assigned.
        if (this.NewUndeadUnitGUIDs.Count > 0)
        {
            var gameService = Services.GetService<IGameService>();
            var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            contenderSnapShot.NewUndeadUnitGUIDs = new List<GameEntityGUID>();
            for (int i = 0; i < this.NewUndeadUnitGUIDs.Count; i++)
            {
                IGameEntity entity;
                if (gameEntityRepositoryService.TryGetValue(this.NewUndeadUnitGUIDs[i], out entity))
                {
                    // GUIDs that are not found, or that resolve to something other than a Unit,
                    // are skipped and left out of the snapshot's GUID list.
                    if (entity is Unit)
                    {
                        // A throwaway EncounterUnit with zero vision, used only to build a
                        // snapshot; it is neither subscribed nor added to EncounterUnits.
                        var encounterUnit = new EncounterUnit((Unit)entity, this, 0, 0);
                        contenderSnapShot.UnitSnapShots.Add(encounterUnit.CreateUnitSnapShot(contenderSnapShot));
                        contenderSnapShot.NewUndeadUnitGUIDs.Add(this.NewUndeadUnitGUIDs[i]);
                    }
                }
            }
        }

        this.contenderSnapShots.Add(contenderSnapShot);
    }

    /// <summary>
    /// An empty or null name throws ArgumentException; false means this name was never passed to
    /// ReportBattleAction.
    /// </summary>
    public bool TryGetBattleActionUserState(StaticString battleActionUserName, out BattleAction.State state)
    {
        if (StaticString.IsNullOrEmpty(battleActionUserName))
        {
            throw new ArgumentException("Invalid battle action user name.", "battleActionUserName");
        }

        Diagnostics.Assert(this.battleActionStates != null);
        return this.battleActionStates.TryGetValue(battleActionUserName, out state);
    }

    /// <summary>
    /// Spends points only for an attacking contender that is still taking part; if the ArmyAction
    /// database or the attack action record is unavailable, nothing is spent.
    /// </summary>
    public void UpdateActionPoints()
    {
        if (this.IsTakingPartInBattle && this.IsAttacking)
        {
            ArmyAction numberOfActionPointPerAttack = null;
            var database = Databases.GetDatabase<ArmyAction>(false);
            if (database != null && database.TryGetValue(ArmyAction_Attack.ReadOnlyName, out numberOfActionPointPerAttack))          
            {
                float numberOfActionPointsToSpend = numberOfActionPointPerAttack.GetCostInActionPoints();
                UpdateActionPoints(numberOfActionPointsToSpend);
            }
        }
    }
    /// <summary>
    /// Virtual so subclasses can change how the attack cost is charged to the game entity.
    /// </summary>
    protected virtual void UpdateActionPoints(float numberOfActionPointsToSpend)
    {
        ArmyAction.SpendSomeNumberOfActionPoints(this.GameEntity, numberOfActionPointsToSpend);
    }

    /// <summary>
    /// The encounter reference is dropped first, so VisibleWorldPositions yields nothing from here
    /// on. Units are unsubscribed and disposed only when disposing is true, but the unit list is
    /// cleared and released in both cases.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        this.encounter = null;

        if (disposing)
        {
            foreach (EncounterUnit encounterUnit in this.EncounterUnits)
            {
                encounterUnit.EncounterUnitSpawn -= this.encounterUnitSpawnEventHandler;
                encounterUnit.Dispose();
            }
        }

        if (this.EncounterUnits != null)
        {
            this.EncounterUnits.Clear();
            this.EncounterUnits = null;
        }

        if (disposing && this.Garrison != null)
        {
            // Tells the garrison it no longer belongs to any encounter; this is skipped on the
            // finalizer path.
            this.Garrison.JoinEncounterAsContender(null);
            this.Garrison = null;
        }

        this.Garrison = null;
        this.WorldPositionable = null;
        this.wrapper = null;
    }

    /// <summary>
    /// Resolves the GUID through the game's entity repository and throws InvalidOperationException
    /// if it is unknown. Each cast gives null when the entity lacks that type; the constructor
    /// asserts on the results afterwards.
    /// </summary>
    protected virtual void Initialize(GameEntityGUID guid)
    {
        var gameService = Services.GetService<IGameService>();
        var gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity = null;
        if (gameEntityRepositoryService.TryGetValue(guid, out gameEntity) == false)
        {
            throw new InvalidOperationException("Invalid game guid.");
        }

        this.GameEntity = gameEntity;
        this.Garrison = gameEntity as IGarrison;
        this.WorldPositionable = gameEntity as IWorldPositionable;
        this.wrapper = gameEntity as SimulationObjectWrapper;
    }
}
