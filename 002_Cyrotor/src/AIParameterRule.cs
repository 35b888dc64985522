/*
 * AIParameterRule adapts one BattleAnalysisRuleDefinition to the IAIParameter<BattleZoneAnalysis>
 * interface for a given BattleZoneAnalysis. The propagation settings and the initial value are
 * passed through from the rule definition without change. A request for a value becomes a lookup
 * at the analysis's current group and grid cell. Subclasses supply that lookup through GetValueAt,
 * and they may override Reset to rebuild per-group data before they are queried.
 */
using Cyrotor;
using Cyrotor.AI.OrderProvider;
using Cyrotor.AI.Tactical;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml.Serialize;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Utilities.Maps;

public abstract class AIParameterRule : Cyrotor.Unity.AI.Decision.IAIParameter<BattleZoneAnalysis>
{
    /// <summary>
    /// Supplies the name, the propagation settings, the initial value and the modifiers that
    /// subclasses read.
    /// </summary>
    protected BattleAnalysisRuleDefinition rule;

    /// <summary>
    /// Gives the battle zone geometry, the encounter and the current group and cell used by
    /// GetValue.
    /// </summary>
    protected BattleZoneAnalysis areaAnalysis;

    public AIParameterRule(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis)
    {
        this.rule = rule;
        this.areaAnalysis = areaAnalysis;
    }

    public StaticString Name
    {
        get { return this.rule.Name; }
    }

    public int PropagationRange
    {
        get { return this.rule.PropagationRange; }
    }

    public BattleAnalysisRuleDefinition.PropagationModeEnum PropagationCost
    {
        get { return this.rule.PropagationCost; }
    }

    public BattleAnalysisRuleDefinition.PropagationModeEnum[] PropagationModes
    {
        get { return this.rule.PropagationModes; }
    }

    public float PropagationCoefficient
    {
        get { return this.rule.PropagationCoefficient; }
    }

    public BattleAnalysisRuleDefinition.PropagationTimeEnum PropagationTime
    {
        get { return this.rule.PropagationTime; }
    }

    public float InitialValue
    {
        get { return this.rule.InitialValue; }
    }

    public BattleAnalysisRuleDefinition.PropagationOperationEnum PropagationOperation
    {
        get { return this.rule.PropagationOperation; }
    }

    /// <summary>
    /// The position comes from the analysis stored at construction, through CurrentGroup and
    /// CurrentGridPosition, not from the argument.
    /// </summary>
    public float GetValue(BattleZoneAnalysis areaAnalysis)
    {
        return this.GetValueAt(this.areaAnalysis.CurrentGroup, this.areaAnalysis.CurrentGridPosition);
    }

    public abstract float GetValueAt(byte group, WorldPosition gridPosition);

    /// <summary>
    /// Does nothing by default, so rules that compute values on demand need no preparation for a
    /// group.
    /// </summary>
    public virtual void Reset(byte battleContenderGroup)
    {
    }
}
