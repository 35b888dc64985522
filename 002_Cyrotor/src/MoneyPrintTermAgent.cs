/*
 * Values a money-print term at a constant 0.75 whenever the relation state is known and 0 when it
 * is unknown; no attitude or empire data is read. ComputeInitValue and ComputeValue both clamp the
 * same helper result.
 */
using Cyrotor;
using Cyrotor.AI;
using Cyrotor.AI.Embedded;
using Cyrotor.AI.Model;
using Cyrotor.AI.Scouting;
using Cyrotor.AI.Scripting;
using Cyrotor.AI.Simulation;
using Cyrotor.AI.Strategy.Blueprints;
using Cyrotor.AI.Strategy.Orders.Diplomacy;
using Cyrotor.Framework;
using UnityEngine;

[PersonalityRegistryPath("AI/AgentDefinition/MoneyPrintTermAgent/")]
public class MoneyPrintTermAgent : DiplomaticTermAgent
{
    public MoneyPrintTermAgent()
    {
    }

    public override void Reset()
    {
        base.Reset();
        if (!base.Enable)
        {
            return;
        }
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        base.ValueInit = Mathf.Clamp01(this.ComputeHeuristicBaseValue());
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        base.Value = Mathf.Clamp01(this.ComputeHeuristicBaseValue());
    }

    private float ComputeHeuristicBaseValue()
    {
        global::Cyrotor.Diagnostics.Assert(base.AttitudeScore != null);
        global::Cyrotor.Diagnostics.Assert(this.DiplomaticRelation != null && this.DiplomaticRelation.State != null);
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
        {
            return 0f;
        }
        // Divided by 100 below to give 0.75, which lies inside 0..1, so the clamp leaves it as it
        // is.
        float result = 75f;
        return result / 100f;
    }
}
