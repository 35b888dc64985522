/*
 * Flat rules compute each value directly from the grid position when it is asked for, so no
 * per-group data is stored and Reset is left as the base no-op. The one concrete rule here scales
 * a cell's distance from the zone's row origin against the zone height.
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
using Cyrotor.Utilities.Maps;



using UnityEngine;
using Cyrotor;
using System.Xml.Serialization;

public abstract class AIParameterFlatRule : AIParameterRule
{
    public AIParameterFlatRule(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    /// <summary>
    /// Forwards every query straight to the subclass computation, so no group or bounds check
    /// happens here.
    /// </summary>
    public override float GetValueAt(byte group, WorldPosition gridPosition)
    {
        return this.ComputeValueAt(group, gridPosition);
    }

    protected abstract float ComputeValueAt(byte group, WorldPosition gridPosition);
}

public class AIParameterFlatRule_DistanceFromCenter : AIParameterFlatRule
{
    public AIParameterFlatRule_DistanceFromCenter(BattleAnalysisRuleDefinition rule, BattleZoneAnalysis areaAnalysis) : base(rule, areaAnalysis)
    {
    }

    protected override float ComputeValueAt(byte group, WorldPosition gridPosition)
    {
        // The absolute relative row is divided by the full height and doubled, so a row offset of
        // half the height gives InitialValue: with Height 10 and relative Row -5, 5 / 10 * 2 = 1,
        // times InitialValue.
        return Mathf.Abs(this.areaAnalysis.BattleZone.ConvertFromGridToRelativePosition(gridPosition).Row) / (float)this.areaAnalysis.BattleZone.Height * 2f * this.InitialValue;
    }
}
