/*
 * Scores the AskToBlackSpot diplomatic term for this AI. The initial value and each recomputed
 * value both come from one heuristic and are clamped into 0..1. The heuristic yields 0 while the
 * relation state is Unknown; otherwise it is the attitude-based value times the personality
 * multiplier.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/AskToBlackSpotTermAgent/")]
public class AskToBlackSpotTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public AskToBlackSpotTermAgent()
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

        // Divides by 100. For example, attitude 60 with multiplier 1.5 gives 90, then 0.9;
        // anything over 100 ends up clamped to 1.
        base_value = base_value / 100f;

        return base_value;
    }
}
