/*
 * Estimates what fraction of the prestige wanted for desired empire plans will still be missing
 * when the current plan choice comes due. Reset totals the bonus-adjusted empire-point cost of
 * each empire plan message on the empire blackboard layer. It scales that total by a
 * personality-tuned ratio to get the wanted prestige, and reads the empire plan account's credit
 * and ratio. The compute methods project the credit forward over the remaining turns of the plan
 * period at the account's share of net empire points, then express the remaining gap as a fraction
 * of the wanted prestige. Initialize must run first, because it resolves the empire, planification
 * department, plan period and sibling "NetEmpirePrestige" agent.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[PersonalityRegistryPath("AI/AgentDefinition/EmpirePlanNeedPrestigeRatioAgent/", new object[] { })]
public class EmpirePlanNeedPrestigeRatioAgent : SimulationAgent
{
    // Fields
    private AIEntity aiEntityEmpire;
    private DepartmentOfPlanificationAndDevelopment departmentOfPlanification;
    private Empire empire;
    private float empirePlanAccountCredit;
    private float empirePlanAccountRatio;
    // Cached in Initialize; it caps the remaining-turn count used in the projection.
    private float empirePlanPeriod;
    // The default of 1 makes wanted prestige equal the total plan cost; personality data loaded in
    // Initialize may change it.
    [InfluencedByPersonality]
    private float wantedEmpirePlanCostRatio = 1f;
    private SimulationNormalizedAgent netEmpirePrestigeAgent;
    private float wantedPrestige;

    // Methods
    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        // Wanted prestige is zero when there are no plan messages or the ratio is zero. This check
        // also guards the division by wantedPrestige below.
        if (this.wantedPrestige <= 0f)
        {
            base.ValueInit = 0f;
        }
        else
        {
            // Keeps the turn count within 0 to the plan period.
            float remainingTurns = Mathf.Clamp(this.departmentOfPlanification.EmpirePlanChoiceRemainingTurn, 0f, this.empirePlanPeriod);
            // One turn fewer than the remaining count is credited. If remainingTurns is 0 the
            // factor becomes −1 and lowers the projection. Example: credit 30, 5 turns, net 40 and
            // ratio 0.25 give 30 + 4 × 10 = 70, and a wanted 100 then yields 0.3.
            float projectedPrestige = this.empirePlanAccountCredit + (remainingTurns - 1f) * (this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint) * this.empirePlanAccountRatio);
            // A projection above the target makes this negative, and the clamp then raises it to
            // ValueMin.
            float prestigeNeedRatio = (this.wantedPrestige - projectedPrestige) / this.wantedPrestige;
            base.ValueInit = Mathf.Clamp(prestigeNeedRatio, base.ValueMin, base.ValueMax);
        }
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        if (this.wantedPrestige <= 0f)
        {
            base.Value = 0f;
        }
        else
        {
            float remainingTurns = Mathf.Clamp(this.departmentOfPlanification.EmpirePlanChoiceRemainingTurn, 0f, this.empirePlanPeriod);
            // Same projection, but it reads net prestige from the sibling agent instead of the
            // empire property.
            float projectedPrestige = this.empirePlanAccountCredit + (remainingTurns - 1f) * (this.netEmpirePrestigeAgent.UnnormalizedValue * this.empirePlanAccountRatio);
            float prestigeNeedRatio = (this.wantedPrestige - projectedPrestige) / this.wantedPrestige;
            base.Value = Mathf.Clamp(prestigeNeedRatio, base.ValueMin, base.ValueMax);
        }
    }

    public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);
        AIPlayer_MajorEmpire contextObject = base.ContextObject as AIPlayer_MajorEmpire;
        if (contextObject == null)
        {
            Diagnostics.LogError("The agent context object is not an ai player.");
        }
        else
        {
            this.empire = contextObject.MajorEmpire;
            if (this.empire == null)
            {
                Diagnostics.LogError("Can't retrieve the empire.");
            }
            else
            {
                this.aiEntityEmpire = contextObject.GetEntity<AIEntity_Empire>();
                Diagnostics.Assert(!(this.aiEntityEmpire == null));
                this.departmentOfPlanification = this.empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
                Diagnostics.Assert(!(this.departmentOfPlanification == null));
                this.empirePlanPeriod = this.departmentOfPlanification.EmpirePlanPeriod;
                Diagnostics.Assert(!(base.ParentGroup == null));
                this.netEmpirePrestigeAgent = (base.ParentGroup.GetAgent((StaticString)"NetEmpirePrestige") as SimulationNormalizedAgent);
                Diagnostics.Assert(!(this.netEmpirePrestigeAgent == null));
                InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.aiEntityEmpire.Empire, this);
            }
        }
    }

    public override void Release()
    {
        this.empire = null;
        this.aiEntityEmpire = null;
        this.netEmpirePrestigeAgent = null;
        this.departmentOfPlanification = null;
        base.Release();
    }

    public override void Reset()
    {
        AILayer_AccountManager layer = this.aiEntityEmpire.GetLayer<AILayer_AccountManager>();
        if (layer == null)
        {
            base.Enable = false;
        }
        else
        {
            // The empire plan layer must exist for the agent to stay enabled.
            AILayer_EmpirePlan empirePlanLayer = this.aiEntityEmpire.GetLayer<AILayer_EmpirePlan>();
            if (empirePlanLayer == null)
            {
                base.Enable = false;
            }
            else
            {
                // A failure here only logs. The agent stays enabled and uses whatever values the
                // call wrote to the out fields.
                if (!layer.TryGetAccountInfos(AILayer_AccountManager.EmpirePlanAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out this.empirePlanAccountCredit, out this.empirePlanAccountRatio))
                {
                    Diagnostics.LogError("Can't get resource account credit.");
                }
                float totalEmpirePlanCost = 0f;
                // Each message adds its plan's cost, so duplicate messages count more than once.
                // With no messages the total stays 0.
                foreach (EvaluableMessage_EmpirePlan empirePlanMessage in this.aiEntityEmpire.AIPlayer.Blackboard.GetMessages<EvaluableMessage_EmpirePlan>(BlackboardLayerID.Empire))
                {
                    EmpirePlanDefinition empirePlanDefinition = this.departmentOfPlanification.GetEmpirePlanDefinition(empirePlanMessage.EmpirePlanClass, empirePlanMessage.EmpirePlanLevel);
                    totalEmpirePlanCost += DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire.SimulationObject, empirePlanDefinition, DepartmentOfTheTreasury.Resources.EmpirePoint);
                }
                this.wantedPrestige = this.wantedEmpirePlanCostRatio * totalEmpirePlanCost;
                // base.Reset runs once the wanted prestige has been recomputed from the current
                // messages.
                base.Reset();
            }
        }
    }
}
