/*
 * Rates imposing a market ban on the receiving empire, whose science department Reset caches. The
 * helper starts from the attitude value and subtracts a penalty at peace. It then scales by the
 * share of the two marketplace technologies the receiver has researched and by a multiplier, and
 * divides by 100. The running value also subtracts a fifth of the market ban chaos score before
 * clamping to 0..1. Unknown relations and alliances score zero.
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

[PersonalityRegistryPath("AI/AgentDefinition/MarketBanTermAgent/")]
public class MarketBanTermAgent : DiplomaticTermAgent
{
    private DepartmentOfScience theirEmpireDepartmentOfScience;

    /// <summary>
    /// Subtracted from the attitude value only when the relation state is Peace; the default is 30.
    /// </summary>
    [InfluencedByPersonality]
    private float peacePenalty = 30f;

    [InfluencedByPersonality]
    private float multiplier = 1f;

    public MarketBanTermAgent()
    {
    }

    public override void Release()
    {
        this.theirEmpireDepartmentOfScience = null;
        base.Release();
    }

    public override void Reset()
    {
        this.theirEmpireDepartmentOfScience = base.EmpireWhichReceives.GetAgency<DepartmentOfScience>();
        global::Cyrotor.Diagnostics.Assert(this.theirEmpireDepartmentOfScience != null);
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
        float heuristicValue = this.ComputeHeuristicBaseValue();
        heuristicValue -= 0.2f * this.DiplomaticRelation.MarketBanChaosScore;
        base.Value = Mathf.Clamp01(heuristicValue);
    }

    private float ComputeHeuristicBaseValue()
    {
        global::Cyrotor.Diagnostics.Assert(base.AttitudeScore != null);
        global::Cyrotor.Diagnostics.Assert(this.DiplomaticRelation != null && this.DiplomaticRelation.State != null);
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
        {
            return 0f;
        }
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Alliance)
        {
            return 0f;
        }
        float score = base.GetValueFromAttitude();
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Peace)
        {
            score -= this.peacePenalty;
        }
        float researchedMarketTechnologyCount = 0f;
        researchedMarketTechnologyCount += ((this.theirEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.MarketplaceMercenaries) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
        researchedMarketTechnologyCount += ((this.theirEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.MarketplaceResources) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
        // Zero, one or two researched technologies scale the score by 0, 0.5 or 1, so with none
        // the term scores 0 whatever the attitude. Example: an attitude value of 50 at peace drops
        // to 20, halves to 10 with one technology, then becomes 0.1.
        score *= researchedMarketTechnologyCount / 2f;
        score *= this.multiplier;
        return score / 100f;
    }
}
