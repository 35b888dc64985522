/*
 * Scores the BlackSpot term from attitude, clamped to 0..1 for both the initial and the recomputed
 * values. An Unknown relation gives 0. Otherwise, borders closed on the other empire's side add a
 * personality bonus before the multiplier and the division by 100.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Simulation;

[PersonalityRegistryPath("AI/AgentDefinition/BlackSpotTermAgent/")]
public class BlackSpotTermAgent : DiplomaticTermAgent
{
    #region personality
    [InfluencedByPersonality]
    private float otherEmpireClosedBordersBonus = 40f;

    [InfluencedByPersonality]
    private float multiplier = 1f;
    #endregion

    public BlackSpotTermAgent()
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

        // For example, attitude 30 plus the 40 bonus is 70, so with multiplier 1 the value is 0.7;
        // without closed borders it would be 0.3.
        if (HasOtherEmpireClosedTheirBorders())
        {
            base_value += otherEmpireClosedBordersBonus;
        }

        base_value = base_value * multiplier;

        base_value = base_value / 100f;

        return base_value;
    }
}
