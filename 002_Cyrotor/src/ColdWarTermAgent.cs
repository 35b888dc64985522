/*
 * Scores the ColdWar term. It is 0 for an Unknown relation. Otherwise it is the attitude value
 * plus a personality baseValue, less a penalty if trade routes are possible, times the multiplier
 * and divided by 100, then clamped to 0..1. While the relation is not already ColdWar, the
 * recomputed value also loses a fifth of the relation state chaos score.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/ColdWarTermAgent/")]
public class ColdWarTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float blockedTradePenalty = 40f;
    [InfluencedByPersonality]
    private float baseValue = 35f;
    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public ColdWarTermAgent()
    { }

    public override void Reset()
    {
        base.Reset();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        this.ValueInit = UnityEngine.Mathf.Clamp01(this.ComputeHeuristicBaseValue());
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        float base_value = this.ComputeHeuristicBaseValue();

        if (this.DiplomaticRelation.State.Name != DiplomaticRelationState.Names.ColdWar)
        {
            base_value -= 0.2f * this.DiplomaticRelation.RelationStateChaosScore;
        }

        this.Value = UnityEngine.Mathf.Clamp01(base_value);
    }

    private float ComputeHeuristicBaseValue()
    {
        Cyrotor.Diagnostics.Assert(this.AttitudeScore != null);
        Cyrotor.Diagnostics.Assert(this.DiplomaticRelation != null && this.DiplomaticRelation.State != null);

        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.Unknown)
        {
            return 0f;
        }

        float base_value = GetValueFromAttitude();

        base_value += baseValue;

        if (this.AreTradeRoutesPossibleWithEmpire())
        {
            // For example, attitude 20 + 35 - 40 = 15, giving 0.15. Outside ColdWar, a chaos score
            // of 0.5 then lowers the recomputed value to 0.05.
            base_value -= blockedTradePenalty;
        }

        base_value = base_value * multiplier;

        base_value = base_value / 100f;

        return base_value;
    }
}
