/*
 * Scores the BlackSpotRemoval term. The initial and recomputed values both come from one heuristic
 * clamped to 0..1. It returns 0 for an Unknown relation or one at War. Otherwise it adds the
 * personality baseValue to the attitude value, applies the multiplier and divides by 100.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/BlackSpotRemovalTermAgent/")]
public class BlackSpotRemovalTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float baseValue = 75f;
    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public BlackSpotRemovalTermAgent()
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

        // Do not ask Black Spot removal when we are at war with the target.
        if (this.DiplomaticRelation.State.Name == DiplomaticRelationState.Names.War)
        {
            return 0f;
        }
        else
        {
            float base_value = GetValueFromAttitude();

            // For example, attitude -20 plus base 75 is 55, which with multiplier 1 gives 0.55.
            // The addition comes before the multiplier, so the multiplier scales the base as well.
            base_value += baseValue;

            base_value = base_value * multiplier;

            base_value = base_value / 100f;

            return base_value;
        }
    }
}
