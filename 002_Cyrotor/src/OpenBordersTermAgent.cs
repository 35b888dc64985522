/*
 * Rates an open-borders term from attitude. A bonus is added when trade routes with the receiving
 * empire are not possible, the relation is at peace and the common-frontier attitude score is
 * positive. Reset caches the planification and science departments of both empires, and the bonus
 * grows with how many of the two trade technologies each side has researched. The score is
 * multiplied, divided by 100 and clamped to 0..1 for both the initial and the running value.
 * Unknown relations score zero.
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

[PersonalityRegistryPath("AI/AgentDefinition/OpenBordersTermAgent/")]
public class OpenBordersTermAgent : DiplomaticTermAgent
{
    private DepartmentOfPlanificationAndDevelopment myEmpireDepartmentOfPlanificationAndDevelopment;

    private DepartmentOfPlanificationAndDevelopment theirEmpireDepartmentOfPlanificationAndDevelopment;

    /// <summary>
    /// Science departments of this empire and of the receiving empire, read in the bonus branch to
    /// count trade technologies.
    /// </summary>
    private DepartmentOfScience myEmpireDepartmentOfScience;

    private DepartmentOfScience theirEmpireDepartmentOfScience;

    /// <summary>
    /// Full bonus, reached only when both sides have researched both trade technologies; it shrinks
    /// in quarters as technologies are missing.
    /// </summary>
    [InfluencedByPersonality]
    private float openedTradeBonus = 40f;

    [InfluencedByPersonality]
    private float multiplier = 1f;

    public OpenBordersTermAgent()
    {
    }

    public override void Release()
    {
        this.myEmpireDepartmentOfPlanificationAndDevelopment = null;
        this.theirEmpireDepartmentOfPlanificationAndDevelopment = null;
        this.myEmpireDepartmentOfScience = null;
        this.theirEmpireDepartmentOfScience = null;
        base.Release();
    }

    public override void Reset()
    {
        // All four departments are fetched and asserted before base.Reset, so they are already set
        // when the base reset runs.
        this.myEmpireDepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.theirEmpireDepartmentOfPlanificationAndDevelopment = base.EmpireWhichReceives.GetAgency<DepartmentOfPlanificationAndDevelopment>();
        this.myEmpireDepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
        this.theirEmpireDepartmentOfScience = base.EmpireWhichReceives.GetAgency<DepartmentOfScience>();
        global::Cyrotor.Diagnostics.Assert(this.myEmpireDepartmentOfPlanificationAndDevelopment != null);
        global::Cyrotor.Diagnostics.Assert(this.theirEmpireDepartmentOfPlanificationAndDevelopment != null);
        global::Cyrotor.Diagnostics.Assert(this.myEmpireDepartmentOfScience != null);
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
        float score = base.GetValueFromAttitude();
        // AreTradeRoutesPossibleWithEmpire is evaluated first, and the peace and common-frontier
        // checks run only when it returns false.
        if (!this.AreTradeRoutesPossibleWithEmpire() && this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Peace && base.GetAbsAttitudeScoreByName(AILayer_Attitude.AttitudeScoreDefinitionReferences.CommonFrontier) > 0f)
        {
            // Each side counts its LandTrade and SeaTrade technologies, from 0 to 2.
            float ourTradeTechnologyCount = ((this.myEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.LandTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f) + ((this.myEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.SeaTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
            float theirTradeTechnologyCount = ((this.theirEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.LandTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f) + ((this.theirEmpireDepartmentOfScience.GetTechnologyState(TechnologyDefinition.Names.SeaTrade) != DepartmentOfScience.ConstructibleElement.State.Researched) ? 0f : 1f);
            // Example: we have both trade technologies and they have one, so 3 of 4 gives 0.75 of
            // the default 40, adding 30. With an attitude value of 10 the score becomes 40, then
            // 0.4.
            score += (ourTradeTechnologyCount + theirTradeTechnologyCount) / 4f * this.openedTradeBonus;
        }
        // The multiplier scales the whole score, the bonus included, before the division by 100.
        score *= this.multiplier;
        return score / 100f;
    }
}
