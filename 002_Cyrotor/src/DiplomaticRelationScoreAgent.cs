/*
 * Exposes the owning AI empire's affinity score toward another empire as this agent's initial
 * value. Initialize resolves the owning empire from the grandparent group's AI player and the
 * other empire from the parent group's context, logging and stopping at the first one missing.
 * ComputeInitValue then reads the affinity from the owner's foreign affairs agency, so it needs
 * Initialize to have succeeded.
 */
using Cyrotor.Unity.AI.Amas;

public class DiplomaticRelationScoreAgent : Cyrotor.Unity.AI.Amas.Agent
{
    private Empire empire;

    private Empire empireWhichReceives;

    public DiplomaticRelationScoreAgent()
    {
    }

    public override void Initialize(Cyrotor.Unity.AI.Amas.AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);

        Cyrotor.Diagnostics.Assert(this.ParentGroup != null && this.ParentGroup.Parent != null);
        AIPlayer_MajorEmpire aiPlayer = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;

        Cyrotor.Diagnostics.Assert(aiPlayer != null);
        this.empire = aiPlayer.MajorEmpire;
        if (this.empire == null)
        {
            Cyrotor.Diagnostics.LogError("The agent's parent context object is not an empire");
            return;
        }

        this.empireWhichReceives = this.ParentGroup.ContextObject as Empire;
        if (this.empireWhichReceives == null)
        {
            Cyrotor.Diagnostics.LogError("The agent context object is not an empire");
            return;
        }
    }

    public override void Release()
    {
        this.empire = null;

        base.Release();
    }

    public override void Reset()
    {
        base.Reset();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        Cyrotor.Diagnostics.Assert(this.empire != null && this.empireWhichReceives != null);

        DepartmentOfForeignAffairs diplomacyAgency = this.empire.GetAgency<DepartmentOfForeignAffairs>();
        Cyrotor.Diagnostics.Assert(diplomacyAgency != null);

        // The relation is looked up from the owner's side toward empireWhichReceives on each call,
        // not cached.
        DiplomaticRelation diplomaticRelation = diplomacyAgency.GetDiplomaticRelation(this.empireWhichReceives);
        Cyrotor.Diagnostics.Assert(diplomaticRelation != null);

        // Taken as is, without clamping or scaling.
        this.ValueInit = diplomaticRelation.AffinityScore;
    }
}
