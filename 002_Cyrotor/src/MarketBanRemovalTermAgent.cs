/*
 * Rates removing a market ban as the attitude value plus a fixed base, times a multiplier, divided
 * by 100 and clamped to 0..1, for both the initial and the running value. Unknown relations and
 * relations at war score zero.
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

[PersonalityRegistryPath("AI/AgentDefinition/MarketBanRemovalTermAgent/")]
public class MarketBanRemovalTermAgent : DiplomaticTermAgent
{
    /// <summary>
    /// Base score on the 0..100 scale, added to the attitude value before the multiplier is
    /// applied.
    /// </summary>
    [InfluencedByPersonality]
    private float baseValue = 75f;

    [InfluencedByPersonality]
    private float multiplier = 1f;

    public MarketBanRemovalTermAgent()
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
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
        {
            return 0f;
        }
        // Example: an attitude value of -20 with the default base 75 and multiplier 1 gives 55,
        // then 0.55. An attitude value of 30 gives 1.05, which the caller clamps to 1.
        float heuristicValue = base.GetValueFromAttitude();
        heuristicValue += this.baseValue;
        heuristicValue *= this.multiplier;
        return heuristicValue / 100f;
    }
}
