/*
 * Computes how urgently the diplomacy account needs prestige (empire points): the gap between the
 * diplomacy layer's wanted prestige and the account's credit, measured against what the account
 * would earn over a set number of turns. Initialize resolves the empire, its AI entity and the
 * sibling "NetEmpirePrestige" agent, then loads personality-tuned fields. Reset reads the account
 * credit, account ratio and wanted prestige, and disables the agent when any source is missing.
 * Both compute methods apply the same formula and clamp to the agent's range, but ComputeInitValue
 * reads the empire property while ComputeValue reads the sibling agent. Initialize must run before
 * Reset, which dereferences aiEntityEmpire.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[PersonalityRegistryPath("AI/AgentDefinition/DiplomacyNeedPrestigeRatioAgent/", new object[] { })]
public class DiplomacyNeedPrestigeRatioAgent : SimulationAgent
{
    // Fields
    private AIEntity aiEntityEmpire;
    private AILayer_Diplomacy aiLayerDiplomacy;
    // Credit and ratio are written directly by TryGetAccountInfos in Reset. The ratio is the share
    // of net empire points that goes to the diplomacy account.
    private float diplomacyAccountCredit;
    private float diplomacyAccountRatio;
    private Empire empire;
    // Default of 10 turns; LoadFieldAndPropertyValues in Initialize may replace it with the
    // empire's personality value.
    [InfluencedByPersonality]
    private float numberOfTurnToReachObjective = 10f;
    private SimulationNormalizedAgent netEmpirePrestigeAgent;
    private float wantedPrestige;

    // Methods
    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        float prestigeShortfall = this.wantedPrestige - this.diplomacyAccountCredit;
        // A zero or negative shortfall means the credit already meets the target, so no need is
        // reported.
        if (prestigeShortfall <= 0f)
        {
            base.ValueInit = 0f;
        }
        else
        {
            float prestigeIncome = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint) * this.diplomacyAccountRatio;
            // With income at or below float.Epsilon the ratio is forced to 1, which avoids
            // dividing by zero. Example: shortfall 50 and income 20 × 0.25 = 5 over 10 turns gives
            // 50 / 50 = 1, and a shortfall of 25 gives 0.5.
            float prestigeNeedRatio = !(prestigeIncome > float.Epsilon) ? 1f : (prestigeShortfall / (this.numberOfTurnToReachObjective * prestigeIncome));
            base.ValueInit = Mathf.Clamp(prestigeNeedRatio, base.ValueMin, base.ValueMax);
        }
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        float prestigeShortfall = this.wantedPrestige - this.diplomacyAccountCredit;
        if (prestigeShortfall <= 0f)
        {
            base.Value = 0f;
        }
        else
        {
            // Here income comes from the sibling agent's unnormalized value, so the result follows
            // the simulated net prestige rather than the raw empire property.
            float prestigeIncome = this.netEmpirePrestigeAgent.UnnormalizedValue * this.diplomacyAccountRatio;
            float prestigeNeedRatio = !(prestigeIncome > float.Epsilon) ? 1f : (prestigeShortfall / (this.numberOfTurnToReachObjective * prestigeIncome));
            base.Value = Mathf.Clamp(prestigeNeedRatio, base.ValueMin, base.ValueMax);
        }
    }

    public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);
        AIPlayer_MajorEmpire contextObject = base.ContextObject as AIPlayer_MajorEmpire;
        // On either failure only an error is logged and the fields stay unset.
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
                Diagnostics.Assert(!(base.ParentGroup == null));
                this.netEmpirePrestigeAgent = (base.ParentGroup.GetAgent((StaticString)"NetEmpirePrestige") as SimulationNormalizedAgent);
                Diagnostics.Assert(!(this.netEmpirePrestigeAgent == null));
                // Runs last so personality values overwrite the field defaults marked with
                // InfluencedByPersonality.
                InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.aiEntityEmpire.Empire, this);
            }
        }
    }

    public override void Release()
    {
        this.empire = null;
        this.aiEntityEmpire = null;
        this.netEmpirePrestigeAgent = null;
        // aiLayerDiplomacy is set in Reset, not Initialize, but is cleared here with the rest.
        this.aiLayerDiplomacy = null;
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
            // A failed lookup disables the agent, and base.Reset is skipped.
            if (!layer.TryGetAccountInfos(AILayer_AccountManager.DiplomacyAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out this.diplomacyAccountCredit, out this.diplomacyAccountRatio))
            {
                Diagnostics.LogError("Can't get resource account credit.");
                base.Enable = false;
            }
            else
            {
                this.aiLayerDiplomacy = this.aiEntityEmpire.GetLayer<AILayer_Diplomacy>();
                if (this.aiLayerDiplomacy == null)
                {
                    Diagnostics.LogError("Can't retrieve diplomacy layer.");
                    base.Enable = false;
                }
                else
                {
                    this.wantedPrestige = this.aiLayerDiplomacy.WantedPrestigePoint;
                    // base.Reset runs only after credit, ratio and wanted prestige are all loaded;
                    // every failure path skips it.
                    base.Reset();
                }
            }
        }
    }
}
