/*
 * Values a money-print nullification term at a flat 0.75 for any relation whose state is known,
 * and 0 for an unknown one, for both the initial and the running value. The helper's assertions
 * expect an attitude score and a relation with a state.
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

[PersonalityRegistryPath("AI/AgentDefinition/MoneyPrintNullificationTermAgent/")]
public class MoneyPrintNullificationTermAgent : DiplomaticTermAgent
{
    public MoneyPrintNullificationTermAgent()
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
        // Fixed score on the same 0..100 scale as the other term agents. It becomes 0.75 and
        // passes the clamp unchanged.
        float result = 75f;
        return result / 100f;
    }
}
