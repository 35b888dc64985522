/*
 * Scores the AskToDeclareWar diplomatic term. The initial value and the recomputed value share one
 * heuristic, clamped into 0..1. That heuristic is 0 for an Unknown relation state; otherwise it is
 * the attitude-based value scaled by the personality multiplier.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/AskToDeclareWarTermAgent/")]
public class AskToDeclareWarTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public AskToDeclareWarTermAgent()
    { }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        this.ValueInit = UnityEngine.Mathf.Clamp01(this.ComputeHeuristicBaseValue());
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        this.Value = UnityEngine.Mathf.Clamp01(this.ComputeHeuristicBaseValue());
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

        base_value = base_value * multiplier;

        // For example, attitude 40 with multiplier 2 gives 80, then 0.8; a negative attitude value
        // ends at 0 after clamping.
        base_value = base_value / 100f;

        return base_value;
    }
}
