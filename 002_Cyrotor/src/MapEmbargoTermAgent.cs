/*
 * Scores a map embargo term from the sibling map-exchange agent, which Reset fetches from the
 * parent group. The running value negates that agent's GetValueBeforeClamp result, subtracts a
 * fifth of the vision chaos score while map exchange is active, and clamps to 0..1. The initial
 * value is zero.
 */
using System.Runtime.CompilerServices;
using Cyrotor;
using UnityEngine;

[PersonalityRegistryPath("AI/AgentDefinition/MapEmbargoTermAgent/")]
public class MapEmbargoTermAgent : DiplomaticTermAgent
{
    private MapExchangeTermAgent mapExchangeTermAgent;

    public MapEmbargoTermAgent()
    {
    }

    public override void Release()
    {
        this.mapExchangeTermAgent = null;
        base.Release();
    }

    public override void Reset()
    {
        this.mapExchangeTermAgent = base.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.MapExchangeTermAgent) as MapExchangeTermAgent;
        global::Cyrotor.Diagnostics.Assert(this.mapExchangeTermAgent != null);
        base.Reset();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        base.ValueInit = 0f;
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        // Example: an exchange value of -0.5 gives 0.5 here, while any positive exchange value
        // ends at 0 after the clamp.
        float heuristicValue = -this.mapExchangeTermAgent.GetValueBeforeClamp();
        if (this.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.MapExchange))
        {
            heuristicValue -= 0.2f * this.DiplomaticRelation.VisionChaosScore;
        }
        base.Value = Mathf.Clamp01(heuristicValue);
    }
}
