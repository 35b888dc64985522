/*
 * Scores the BlackSpotNullification term from a fixed personality value rather than from attitude.
 * The value 90 becomes 0.9, unless the relation state is Unknown, which gives 0. The recomputed
 * value also subtracts a fifth of the relation's black spot chaos score before clamping to 0..1;
 * the initial value does not.
 */
using Cyrotor.Unity.AI.Amas;

[PersonalityRegistryPath("AI/AgentDefinition/BlackSpotNullificationTermAgent/")]
public class BlackSpotNullificationTermAgent : DiplomaticTermAgent
{
    private DepartmentOfScience myEmpireDepartmentOfScience;

    #region personality
    [InfluencedByPersonality]
    private float baseValue = 90f;
    #endregion

    public BlackSpotNullificationTermAgent()
    { }

    public override void Release()
    {
        this.myEmpireDepartmentOfScience = null;
        base.Release();
    }

    public override void Reset()
    {
        // Looked up in Reset, before base.Reset, and cleared again in Release.
        this.myEmpireDepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
        Cyrotor.Diagnostics.Assert(this.myEmpireDepartmentOfScience != null);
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

        // For example, base 0.9 and chaos score 2 give 0.5; a chaos score of 4.5 or more drives
        // the value to 0.
        base_value -= 0.2f * this.DiplomaticRelation.BlackSpotChaosScore;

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

        float base_value = baseValue;

        return base_value / 100f;
    }
}
