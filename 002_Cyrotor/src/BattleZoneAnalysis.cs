/*
 * Scores candidate world positions of a battle zone for one unit and picks the first one that unit
 * can reach. Initialize must run first: it builds the rule objects named in the rule database
 * through reflection, registers them as DecisionMaker outputs, fetches the pathfinding and
 * positioning services and fills the shared battle tile specifications. ResetBattleZone must then
 * set a zone, since Propagate spreads each grid rule's per-group values over that zone's hex
 * tiles. SelectWorldPosition sets the Current* properties that rules read, propagates, derives
 * per-unit multipliers, evaluates the area and clears that state again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities.Maps;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class BattleZoneAnalysis : IDecisionMakerContext, IAIEvaluationHelper<WorldPosition, BattleZoneAnalysis>
{
    #region Fields
    /// <summary>
    /// Multiplier used for any parameter that no applicable modifier set names, so that parameter
    /// is left unscaled.
    /// </summary>
    public const float DefaultModifierValue = 1f;

    private AIParameterRule[] aiParameterRules;
    /// <summary>
    /// Static, so these are shared by every analysis instance.
    /// InitializeBattleTileContextSpecification fills each rule only while it is null, so the first
    /// rule found is kept.
    /// </summary>
    public static PathfindingWorldContext.TileContext BattleNoUnitSpecification;
    public static PathfindingWorldContext.TileContext BattleSameGroupUnitSpecification;
    public static PathfindingWorldContext.TileContext BattleEnemyGroupUnitSpecification;

    public static StaticString BattleNoUnitSpecificationName = "Battle_NoUnit";
    public static StaticString BattleSameGroupUnitSpecificationName = "Battle_SameGroupUnit";
    public static StaticString BattleEnemyGroupUnitSpecificationName = "Battle_EnemyGroupUnit";

    private IPathfindingService pathfindingService;
    private IWorldPositionningService worldPositionningService;
    private DecisionMaker<WorldPosition, BattleZoneAnalysis> decisionMaker;
    private BattleEncounter battleEncounter;
    private IDatabase<BattleAnalysisModifiers> battleAnalysisModifierDatabase;
    private List<DecisionResult> decisions = new List<DecisionResult>();
    private Dictionary<string, object> decisionMakerParameters = new Dictionary<string, object>();
    /// <summary>
    /// Per-parameter multipliers for the unit being evaluated, rebuilt by ComputeUnitModifiers on
    /// each SelectWorldPosition.
    /// </summary>
    private Dictionary<StaticString, float> unitModifiers = new Dictionary<StaticString, float>();
    /// <summary>
    /// Modifier prerequisites are checked against this context, which holds the current unit and
    /// the opponent army set in SelectWorldPosition.
    /// </summary>
    private InterpreterContext interpreterContext = new InterpreterContext(null);
    #endregion

    #region IDecisionMakerContext
    /// <summary>
    /// Because this is an iterator, the assignment runs only when the caller starts enumerating.
    /// The rules then read CurrentGridPosition for the element being scored.
    /// </summary>
    public IEnumerable<IAIParameter<BattleZoneAnalysis>> GetAIParameters(WorldPosition element)
    {
        this.CurrentGridPosition = this.BattleZone.ConvertFromWorldToGridPosition(element);
        for (int i = 0; i < aiParameterRules.Length; i++)
        {
            yield return aiParameterRules[i];
        }
        yield break;
    }

    /// <summary>
    /// No converters or prerequisites are yielded here, so elements are scored by the rules alone.
    /// </summary>
    public IEnumerable<IAIParameterConverter<BattleZoneAnalysis>> GetAIParameterConverters(StaticString aiParameterName)
    {
        yield break;
    }

    public IEnumerable<IAIPrerequisite<BattleZoneAnalysis>> GetAIPrerequisites(WorldPosition element)
    {
        yield break;
    }

    /// <summary>
    /// Each definition names a type by assembly-qualified name. Names that do not resolve, and
    /// types that are not AIParameterRule, are skipped. A resolved type needs a constructor taking
    /// the definition and this analysis, otherwise Activator.CreateInstance throws.
    /// </summary>
    private void GatherRules()
    {
        var ruleDatabase = Databases.GetDatabase<BattleAnalysisRuleDefinition>(false);
        List<AIParameterRule> rules = new List<AIParameterRule>();
        foreach (BattleAnalysisRuleDefinition rule in ruleDatabase)
        {
            Type ruleType = Type.GetType(rule.RuleAssemblyName);
            if (ruleType != null)
            {
                AIParameterRule aiparameterRule = Activator.CreateInstance(ruleType, new object[] { rule, this }) as AIParameterRule;
                if (aiparameterRule != null)
                {
                    rules.Add(aiparameterRule);
                }
            }
        }

        this.aiParameterRules = rules.ToArray();
    }
    #endregion

    #region Properties
    public BattleEncounter BattleEncounter
    {
        get
        {
            return this.battleEncounter;
        }
    }

    //  Actual battle zone
    public IBattleZone BattleZone { get; set; }

    //  Current group being computed
    public byte CurrentGroup { get; set; }

    //  Current grid position being treated
    public WorldPosition CurrentGridPosition { get; set; }

    // Current unit beind considered
    public Unit CurrentUnit { get; set; }

    // Current pathfinding world context
    public PathfindingWorldContext PathfindingWorldContext { get; set; }

    // Current deployment from the current unit
    public Deployment CurrentDeployment { get; set; }
    #endregion
    #region Init/Release
    /// <summary>
    /// A specification is looked up only while its rule is still null, so the first successful call
    /// fixes it for all instances. A missing entry falls back to the Default rule with a warning.
    /// IsNeighboursValid later compares tile contexts against these rules by reference.
    /// </summary>
    public void InitializeBattleTileContextSpecification()
    {
        IDatabase<PathfindingRule> database = Databases.GetDatabase<PathfindingRule>(false);
        Diagnostics.Assert(database != null);

        PathfindingRule defaultTileRule;
        StaticString key = "Default";
        if (database.TryGetValue(key, out defaultTileRule) == false)
        {
            Diagnostics.LogError("Can't get default specification named '{0}'.", new object[] { key });
        }

        if (BattleNoUnitSpecification.AdditionalRule == null)
        {
            if (database.TryGetValue(BattleNoUnitSpecificationName, out BattleNoUnitSpecification.AdditionalRule) == false)
            {
                BattleNoUnitSpecification.AdditionalRule = defaultTileRule;
                Diagnostics.LogWarning("Can't get BattleNoUnit specification named '{0}', it is set to default specification '{1}'.", new object[] { BattleNoUnitSpecificationName, key });
            }
        }

        if (BattleSameGroupUnitSpecification.AdditionalRule == null)
        {
            if (database.TryGetValue(BattleSameGroupUnitSpecificationName, out BattleSameGroupUnitSpecification.AdditionalRule) == false)
            {
                BattleSameGroupUnitSpecification.AdditionalRule = defaultTileRule;
                Diagnostics.LogWarning("Can't get BattleSameGroupUnit specification named '{0}', it is set to default specification '{1}'.", new object[] { BattleSameGroupUnitSpecificationName, key });
            }
        }

        if (BattleEnemyGroupUnitSpecification.AdditionalRule == null)
        {
            if (database.TryGetValue(BattleEnemyGroupUnitSpecificationName, out BattleEnemyGroupUnitSpecification.AdditionalRule) == false)
            {
                BattleEnemyGroupUnitSpecification.AdditionalRule = defaultTileRule;
                Diagnostics.LogWarning("Can't get BattleEnemyGroupUnit specification named '{0}', it is set to default specification '{1}'.", new object[] { BattleEnemyGroupUnitSpecificationName, key });
            }
        }
        // Zone of control is turned off on all three specifications on every call, whether or not
        // they were already filled.
        BattleNoUnitSpecification.IsProvidingZoneOfControl = false;
        BattleSameGroupUnitSpecification.IsProvidingZoneOfControl = false;
        BattleEnemyGroupUnitSpecification.IsProvidingZoneOfControl = false;
    }

    /// <summary>
    /// Rules must exist before their names are registered as outputs, and the services must be
    /// fetched before any propagation or path query uses them.
    /// </summary>
    public virtual void Initialize(BattleEncounter battleEncounter)
    {
        this.battleEncounter = battleEncounter;

        GatherRules();

        this.decisionMaker = new DecisionMaker<WorldPosition, BattleZoneAnalysis>(this, this);
        this.decisionMaker.ParameterContextModifierDelegate = this.ParameterContextModifierDelegate;
        for (int i = 0; i < this.aiParameterRules.Length; i++)
        {
            this.decisionMaker.RegisterOutput(this.aiParameterRules[i].Name);
        }

        this.battleAnalysisModifierDatabase = Databases.GetDatabase<BattleAnalysisModifiers>(false);

        IGameService gameService = Services.GetService<IGameService>();
        this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        this.InitializeBattleTileContextSpecification();
    }
    /// <summary>
    /// Drops references but leaves the static specifications and the dictionaries as they are;
    /// Initialize is needed again before reuse.
    /// </summary>
    public virtual void Release()
    {
        this.battleEncounter = null;
        this.aiParameterRules = null;
        this.decisionMaker = null;
        this.battleAnalysisModifierDatabase = null;
        this.pathfindingService = null;
        this.worldPositionningService = null;
        this.CurrentUnit = null;
        this.BattleZone = null;
    }
    #endregion

    #region Methods
    public void ResetBattleZone(BattleZone battleZone)
    {
        this.BattleZone = battleZone;
    }
    /// <summary>
    /// At Reset time Propagate resets every rule for the group, including rules that do not
    /// propagate.
    /// </summary>
    public void ResetGroup(byte group)
    {
        this.Propagate(group, PathfindingMovementCapacity.Ground, BattleAnalysisRuleDefinition.PropagationTimeEnum.Reset);
    }
    public void RefreshGroup(byte group, BattleAnalysisRuleDefinition.PropagationTimeEnum propagationTime)
    {
        this.Propagate(group, PathfindingMovementCapacity.Ground, propagationTime);
    }
    public void Register(string name, object value)
    {
        if (decisionMakerParameters.ContainsKey(name) == false)
        {
            this.decisionMakerParameters.Add(name, value);
        }
        else
        {
            this.decisionMakerParameters[name] = value;
        }
    }
    /// <summary>
    /// Returns WorldPosition.Invalid when area is null or when no decision yields a position
    /// reachable from startingPosition. The group, unit and pathfinding context are visible to
    /// rules only during propagation and evaluation, and are cleared before the path checks.
    /// </summary>
    public WorldPosition SelectWorldPosition(byte group, Unit unit, IEnumerable<WorldPosition> area, WorldPosition startingPosition, PathfindingWorldContext pathfindingWorldContext, SimulationObject opponentContext)
    {
        if (area == null)
        {
            return WorldPosition.Invalid;
        }
        // Setup
        this.CurrentGroup = group;
        this.CurrentUnit = unit;
        this.PathfindingWorldContext = pathfindingWorldContext;
        this.interpreterContext.SimulationObject = this.CurrentUnit;
        // Makes the opponent available to modifier prerequisites under the name OpponentArmy; this
        // registration stays in the context after the method returns.
        this.interpreterContext.Register("OpponentArmy", opponentContext);
        // Propagate datas
        this.Propagate(group, PathfindingMovementCapacity.Ground, BattleAnalysisRuleDefinition.PropagationTimeEnum.BeforeUnit, pathfindingWorldContext);
        // Compute the modifiers for the current unit
        this.ComputeUnitModifiers(unit);
        // Evaluate
        this.decisions.Clear();
        // Results go into the reused decisions list, which is cleared just before so entries from
        // the previous unit do not remain.
        this.decisionMaker.EvaluateDecisions(area, ref this.decisions);
        // Unset
        this.CurrentGroup = 0;
        this.CurrentUnit = null;
        this.PathfindingWorldContext = null;
        // Returns the world position of the best decision result
        for (int i = 0; i < this.decisions.Count; i++)
        {
            // Decisions are scanned in the order EvaluateDecisions left them. The first one that
            // either is the starting tile or has a path is returned; the path query ignores
            // armies, diplomacy, fog of war, sieges and the other listed flags.
            WorldPosition worldPosition = (WorldPosition)this.decisions[i].Element;
            if (startingPosition == worldPosition || pathfindingService.FindPath(unit, startingPosition, worldPosition, PathfindingManager.RequestMode.Default, pathfindingWorldContext, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null) != null)
            {
                return worldPosition;
            }
        }
        return WorldPosition.Invalid;
    }

    /// <summary>
    /// Handed to the decision maker. It returns the unit multiplier computed for the parameter, or
    /// DefaultModifierValue when none exists.
    /// </summary>
    private float ParameterContextModifierDelegate(WorldPosition element, StaticString parameterName)
    {
        if (this.unitModifiers.ContainsKey(parameterName))
        {
            return this.unitModifiers[parameterName];
        }
        return DefaultModifierValue;
    }

    /// <summary>
    /// A modifier set applies only if each of its prerequisites passes against interpreterContext.
    /// A set with null prerequisites always applies.
    /// </summary>
    private void ComputeUnitModifiers(Unit unit)
    {
        this.unitModifiers.Clear();
        foreach (BattleAnalysisModifiers modifier in this.battleAnalysisModifierDatabase)
        {
            bool result = true;
            if (modifier.Prerequisites != null)
            {
                for (int i = 0; i < modifier.Prerequisites.Length; i++)
                {
                    Prerequisite prerequisite = modifier.Prerequisites[i];
                    if (prerequisite.Check(this.interpreterContext) == false)
                    {
                        result = false;
                        break;
                    }
                }
            }
            if (result)
            {
                this.FillUnitModifier(modifier);
            }
        }
    }

    /// <summary>
    /// Sets that name the same parameter multiply together: 1.5 from one set and 2 from another
    /// give 3.
    /// </summary>
    private void FillUnitModifier(BattleAnalysisModifiers battleAnalysisModifier)
    {
        if (battleAnalysisModifier == null)
        {
            return;
        }
        for (int i = 0; i < battleAnalysisModifier.Modifiers.Length; i++)
        {
            string modifierName = battleAnalysisModifier.Modifiers[i].Name;
            if (this.unitModifiers.ContainsKey(modifierName))
            {
                this.unitModifiers[modifierName] *= battleAnalysisModifier.Modifiers[i].Value;
            }
            else
            {
                this.unitModifiers.Add(modifierName, battleAnalysisModifier.Modifiers[i].Value);
            }
        }
    }
    /// <summary>
    /// For each grid rule that needs propagation at this time, the group's map is reset and then
    /// diffused PropagationRange times. On each pass every tile pushes its value, scaled by the
    /// coefficient and divided by the transition cost, to its six hex neighbours inside the zone,
    /// and ComputeNewValue merges the pushes. Other rules are reset only at Reset time. BattleZone
    /// must be set.
    /// </summary>
    private void Propagate(byte group, PathfindingMovementCapacity capacity, BattleAnalysisRuleDefinition.PropagationTimeEnum propagationTime, PathfindingWorldContext worldContext = null)
    {
        for (int i = 0; i < aiParameterRules.Length; i++)
        {
            AIParameterGridRule rule = this.aiParameterRules[i] as AIParameterGridRule;
            if (rule == null || rule.NeedPropagation(propagationTime) == false)
            {
                // Resets the heatmaps
                if (propagationTime == BattleAnalysisRuleDefinition.PropagationTimeEnum.Reset)
                {
                    this.aiParameterRules[i].Reset(group);
                }
                continue;
            }

            rule.Reset(group);

            // Each pass reads the previous map and writes a fresh one, so a pass uses only values
            // from the pass before, whatever the tile scan order.
            GridMap<float> gridMap = rule.ValuesByContenders[group];
            GridMap<float> newMap = new GridMap<float>(gridMap.ID, this.BattleZone.Width, this.BattleZone.Height, null);

            // Propagates
            for (int iteration = 0; iteration < this.aiParameterRules[i].PropagationRange; iteration++)
            {
                newMap = new GridMap<float>(gridMap.ID, this.BattleZone.Width, this.BattleZone.Height, null);

                for (int row = 0; row < gridMap.Height; row++)
                {
                    for (int column = 0; column < gridMap.Width; column++)
                    {
                        float value = gridMap.GetValue(row, column);
                        WorldPosition worldCurrentPosition = this.BattleZone.ConvertFromGridToWorldPosition(new WorldPosition(row, column));
                        if (worldCurrentPosition.IsValid == false)
                        {
                            continue;
                        }

                        // Odd and even rows have different neighbour offsets on this hex layout,
                        // so row parity picks the offset table.
                        int pairImpair = worldCurrentPosition.Row % 2;

                        for (int orientation = 0; orientation < 6; orientation++)
                        {
                            int[] neighborOffset = WorldPosition.NeighborOffsets[pairImpair][orientation];
                            WorldPosition neighborPosition = new WorldPosition(worldCurrentPosition.Row + neighborOffset[0], worldCurrentPosition.Column + neighborOffset[1]);
                            // Neighbours are wrapped or invalidated against the world's own
                            // parameters. Those outside the zone are then filtered out by
                            // IsNeighboursValid.
                            neighborPosition = WorldPosition.GetValidPosition(neighborPosition, this.worldPositionningService.World.WorldParameters);
                            if (neighborPosition.IsValid == false)
                            {
                                continue;
                            }
                            if (IsNeighboursValid(this.aiParameterRules[i], worldCurrentPosition, neighborPosition, capacity, worldContext) == false)
                            {
                                continue;
                            }

                            WorldPosition gridNeighborPosition = this.BattleZone.ConvertFromWorldToGridPosition(neighborPosition);
                            float transitionCost = ComputeTransitionCost(this.aiParameterRules[i], worldCurrentPosition, neighborPosition, capacity);
                            // Clamping to 1 stops cheap transitions from amplifying values. Value
                            // 8 with coefficient 0.5 and cost 2 pushes 2, while a cost of 0.5 is
                            // raised to 1 and pushes 4.
                            if (transitionCost < 1)
                            {
                                transitionCost = 1;
                            }

                            float oldValue = newMap.GetValue(gridNeighborPosition);
                            float previousValue = gridMap.GetValue(gridNeighborPosition);
                            float newValue = value * (this.aiParameterRules[i].PropagationCoefficient / transitionCost);
                            // Argument order matters: newMap's value so far becomes lastValue, and
                            // the previous pass's value becomes oldValue in ComputeNewValue.
                            newValue = this.ComputeNewValue(this.aiParameterRules[i], oldValue, newValue, previousValue);
                            newMap.SetValue(gridNeighborPosition, newValue);
                        }
                    }
                }

                gridMap = newMap;
            }

            // The result of the last pass replaces the group's stored map.
            rule.ValuesByContenders[group] = newMap;
        }
    }

    /// <summary>
    /// The neighbour must be an available zone tile, and every listed mode must accept the step.
    /// AvoidEnemy and AvoidAllied check the current tile's context, not the neighbour's, and stop
    /// spreading out of a tile whose rule is the enemy or same-group specification, compared by
    /// reference. Without a world context, as from ResetGroup and RefreshGroup, these two modes
    /// pass.
    /// </summary>
    private bool IsNeighboursValid(AIParameterRule rule, WorldPosition currentWorldPosition, WorldPosition neighbourWorldPosition, PathfindingMovementCapacity capacity, PathfindingWorldContext worldContext)
    {
        if (this.BattleZone.IsWorldPositionAvailable(neighbourWorldPosition) == false)
        {
            return false;
        }
        for (int i = 0; i < rule.PropagationModes.Length; i++)
        {
            switch (rule.PropagationModes[i])
            {
                case BattleAnalysisRuleDefinition.PropagationModeEnum.Terrain:
                    {
                        if (this.pathfindingService.IsTransitionPassable(currentWorldPosition, neighbourWorldPosition, capacity, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges) == false)
                        {
                            return false;
                        }
                    }
                    break;
                case BattleAnalysisRuleDefinition.PropagationModeEnum.AvoidEnemy:
                    {
                        if (worldContext != null)
                        {
                            PathfindingWorldContext.TileContext tileContext = worldContext.GetTileContext(currentWorldPosition);
                            if (tileContext.AdditionalRule != null && tileContext.AdditionalRule == BattleEnemyGroupUnitSpecification.AdditionalRule)
                            {
                                return false;
                            }
                        }
                    }
                    break;
                case BattleAnalysisRuleDefinition.PropagationModeEnum.AvoidAllied:
                    {
                        if (worldContext != null)
                        {
                            PathfindingWorldContext.TileContext tileContext = worldContext.GetTileContext(currentWorldPosition);
                            if (tileContext.AdditionalRule != null && tileContext.AdditionalRule == BattleSameGroupUnitSpecification.AdditionalRule)
                            {
                                return false;
                            }
                        }
                    }
                    break;
                case BattleAnalysisRuleDefinition.PropagationModeEnum.Absolute:
                    {
                        break;
                    }
            }
        }
        return true;
    }

    /// <summary>
    /// With PropagationCost set to dynamicsat, the first Terrain or Absolute entry in
    /// PropagationModes decides the cost and other modes are skipped. Otherwise PropagationCost
    /// itself decides. Terrain asks the pathfinding service with the same ignore flags used for
    /// passability; every other case costs 1.
    /// </summary>
    private float ComputeTransitionCost(AIParameterRule rule, WorldPosition currentWorldPosition, WorldPosition neighbourWorldPosition, PathfindingMovementCapacity capacity)
    {
        if (rule.PropagationCost == BattleAnalysisRuleDefinition.PropagationModeEnum.dynamicsat)
        {
            for (int i = 0; i < rule.PropagationModes.Length; i++)
            {
                switch (rule.PropagationModes[i])
                {
                    case BattleAnalysisRuleDefinition.PropagationModeEnum.Terrain:
                        {
                            return this.pathfindingService.GetTransitionCost(currentWorldPosition, neighbourWorldPosition, capacity, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);
                        }
                    case BattleAnalysisRuleDefinition.PropagationModeEnum.Absolute:
                        {
                            return 1f;
                        }
                }
            }
        }
        else
        {
            switch (rule.PropagationCost)
            {
                case BattleAnalysisRuleDefinition.PropagationModeEnum.Terrain:
                    {
                        return this.pathfindingService.GetTransitionCost(currentWorldPosition, neighbourWorldPosition, capacity, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);
                    }
                case BattleAnalysisRuleDefinition.PropagationModeEnum.Absolute:
                    {
                        return 1f;
                    }
            }
        }
        return 1f;
    }

    /// <summary>
    /// lastValue is what newMap already holds from other pushes this pass, and oldValue is the
    /// neighbour's value from the previous pass. Sum ignores oldValue, so pushes of 2 and 3 onto
    /// one tile add 5 to its starting value. Minimum and Maximum compare all three values, and any
    /// unlisted operation falls to Maximum.
    /// </summary>
    private float ComputeNewValue(AIParameterRule rule, float lastValue, float newValue, float oldValue)
    {
        switch (rule.PropagationOperation)
        {
            case BattleAnalysisRuleDefinition.PropagationOperationEnum.Minimum:
                {
                    return Mathf.Min(oldValue, newValue, lastValue);
                }
            case BattleAnalysisRuleDefinition.PropagationOperationEnum.Sum:
                {
                    return lastValue + newValue;
                }
            case BattleAnalysisRuleDefinition.PropagationOperationEnum.Maximum:
            default:
                {
                    return Mathf.Max(oldValue, newValue, lastValue);
                }
        }
    }
    #endregion
}
