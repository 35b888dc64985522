/*
 * Scores the CommercialEmbargo term as the mirror of the CommercialAgreement term agent in the
 * same group. The agreement's pre-clamp value is negated, lowered by a fifth of the commercial
 * chaos score while an agreement is active, then clamped to 0..1.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/CommercialEmbargoTermAgent/")]
public class CommercialEmbargoTermAgent : DiplomaticTermAgent
{
    private CommercialAgreementTermAgent commercialAgreementTermAgent;

    public CommercialEmbargoTermAgent()
    { }

    public override void Release()
    {
        this.commercialAgreementTermAgent = null;
        base.Release();
    }

    public override void Reset()
    {
        // Fetched by name from the parent group in Reset, before base.Reset, because ComputeValue
        // depends on it.
        this.commercialAgreementTermAgent = this.ParentGroup.GetAgent(AILayer_DiplomacyAmas.AgentNames.CommercialAgreementTermAgent) as CommercialAgreementTermAgent;
        Cyrotor.Diagnostics.Assert(this.commercialAgreementTermAgent != null);
        base.Reset();
    }

    protected override void ComputeInitValue()
    {
        this.ValueInit = 0f;
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();

        // For example, an agreement value of -0.6 gives 0.6 here, while any positive agreement
        // value ends at 0.
        float value = -this.commercialAgreementTermAgent.GetValueBeforeClamp();

        if (this.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.CommercialAgreement))
        {
            value -= 0.2f * this.DiplomaticRelation.CommercialChaosScore;
        }

        this.Value = UnityEngine.Mathf.Clamp01(value);
    }
}
