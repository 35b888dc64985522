/*
 * Scores the CloseBorders term. It is 0 for an Unknown relation or when the common frontier
 * attitude score is not above zero. Otherwise it is the attitude value, less a penalty when trade
 * routes are possible, times the multiplier, over 100. Recomputed values also drop by a fifth of
 * the borders chaos score while CloseBorders is not yet active.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/CloseBordersTermAgent/")]
public class CloseBordersTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float blockedTradePenalty = 40f;
    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public CloseBordersTermAgent()
    { }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        this.ValueInit = UnityEngine.Mathf.Clamp01(this.ComputeHeuristicBaseValue());
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        float base_value = this.ComputeHeuristicBaseValue();

        if (!this.DiplomaticRelation.HasActiveAbility(DiplomaticAbilityDefinition.CloseBorders))
        {
            base_value -= 0.2f * this.DiplomaticRelation.BordersChaosScore;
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

        // A frontier score of zero or less ends the heuristic at 0 before attitude is read.
        if (this.GetAbsAttitudeScoreByName(AILayer_Attitude.AttitudeScoreDefinitionReferences.CommonFrontier) <= 0f)
        {
            return 0f;
        }

        float base_value = GetValueFromAttitude();

        if (this.AreTradeRoutesPossibleWithEmpire())
        {
            // For example, attitude 70 with trade routes possible gives 30, then 0.3 with
            // multiplier 1.
            base_value -= blockedTradePenalty;
        }

        base_value = base_value * multiplier;

        base_value = base_value / 100f;

        return base_value;
    }
}
