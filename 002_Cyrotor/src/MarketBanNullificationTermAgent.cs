/*
 * Rates nullifying a market ban by how many of two marketplace technologies this agent's own
 * empire has researched. Reset caches that empire's science department, and
 * ComputeHeuristicBaseValue reads it on every call. Both value passes call that helper. Only the
 * running value then subtracts a fifth of the relation's market ban chaos score before clamping to
 * 0..1. An unknown relation scores zero.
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

[PersonalityRegistryPath("AI/AgentDefinition/MarketBanNullificationTermAgent/")]
public class MarketBanNullificationTermAgent : DiplomaticTermAgent
{
    private DepartmentOfScience myEmpireDepartmentOfScience;

    /// <summary>
    /// Points per researched marketplace technology, on a 0..100 scale that the helper divides by
    /// 100; the default is 45.
    /// </summary>
    [InfluencedByPersonality]
    private float bonusPerMarketplaceTechnology = 45f;

    public MarketBanNullificationTermAgent()
    {
    }

    public override void Release()
    {
        this.myEmpireDepartmentOfScience = null;
        base.Release();
    }

    public override void Reset()
    {
        this.myEmpireDepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
        global::Cyrotor.Diagnostics.Assert(this.myEmpireDepartmentOfScience != null);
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
        // Example: with both technologies researched the base is 0.9, and a chaos score of 1 takes
        // off 0.2, leaving 0.7 before the clamp.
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
        float result = 0f;
        float researchedMarketplaceTechnologyCount = 0f;
        researchedMarketplaceTechnologyCount += ((this.myEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.MarketplaceMercenaries) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
        researchedMarketplaceTechnologyCount += ((this.myEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.MarketplaceResources) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
        // With the default 45, no technologies give 0, one gives 45 and then 0.45, and both give
        // 90 and then 0.9. This stays below 1 unless the per-technology bonus is raised above 50.
        result += researchedMarketplaceTechnologyCount * this.bonusPerMarketplaceTechnology;
        return result / 100f;
    }
}
