/*
 * Feeds an AI major empire's attitude toward another empire into the agent network as a number.
 * Initialize resolves the owning empire from the grandparent group's AI player and the receiving
 * empire from the parent group's context. Reset then fetches the attitude record through the AI
 * player's empire entity and attitude layer, using the receiving empire, so Initialize must have
 * succeeded first. ComputeInitValue sums the scores that the definition selects by modifier name
 * and category.
 */
using Cyrotor.Unity.AI.Amas;

public class AttitudeScoreAgent : Cyrotor.Unity.AI.Amas.Agent
{
    /// <summary>
    /// Attitude of the owning empire toward empireWhichReceives. It is filled by Reset and read by
    /// ComputeInitValue, so it stays null until Reset succeeds.
    /// </summary>
    private AILayer_Attitude.Attitude attitude;

    private AttitudeScoreAgentDefinition attitudeAgentDefinition;

    private Empire empire;

    private Empire empireWhichReceives;

    public AttitudeScoreAgent()
    {
    }

    public override void Initialize(Cyrotor.Unity.AI.Amas.AgentDefinition agentDefinition, Cyrotor.Unity.AI.Amas.AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);

        this.attitudeAgentDefinition = agentDefinition as AttitudeScoreAgentDefinition;

        Cyrotor.Diagnostics.Assert(this.attitudeAgentDefinition != null);

        Cyrotor.Diagnostics.Assert(this.ParentGroup != null && this.ParentGroup.Parent != null);
        // The grandparent group's context is the AI player. On any failed lookup Initialize logs
        // an error and returns, leaving the later fields null.
        AIPlayer_MajorEmpire aiPlayer = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
        if (aiPlayer == null)
        {
            Cyrotor.Diagnostics.LogError("The agent's parent context object is not an ai player");
            return;
        }
        this.empire = aiPlayer.MajorEmpire;
        if (this.empire == null)
        {
            Cyrotor.Diagnostics.LogError("The agent's parent context object is not an empire");
            return;
        }

        // The parent group's own context is the empire that this score concerns.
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
        this.empireWhichReceives = null;
        this.attitude = null;
        this.attitudeAgentDefinition = null;

        base.Release();
    }

    public override void Reset()
    {
        Cyrotor.Diagnostics.Assert(this.ParentGroup != null && this.ParentGroup.Parent != null);
        AIPlayer_MajorEmpire aiPlayer = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;

        Cyrotor.Diagnostics.Assert(aiPlayer != null);
        AIEntity_Empire aiEntity = aiPlayer.GetEntity<AIEntity_Empire>();
        if (aiEntity == null)
        {
            Cyrotor.Diagnostics.LogError("The ai player must have an ai entity empire.");
            // Each failure here disables the agent and returns before base.Reset runs.
            this.Enable = false;
            return;
        }
        AILayer_Attitude aiLayer = aiEntity.GetLayer<AILayer_Attitude>();
        if (aiLayer == null)
        {
            Cyrotor.Diagnostics.LogError("The ai player must have an ai layer attitude.");
            this.Enable = false;
            return;
        }

        this.attitude = aiLayer.GetAttitude(this.empireWhichReceives);
        if (attitude == null)
        {
            Cyrotor.Diagnostics.LogError("Can't retrieve the attitude score.");
            this.Enable = false;
            return;
        }

        // Runs last, and only once the attitude is in place.
        base.Reset();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();

        float value = 0f;

        Cyrotor.Diagnostics.Assert(this.attitude != null);
        Cyrotor.Diagnostics.Assert(this.attitudeAgentDefinition != null);

        // Either list is null when its XML elements are absent. Each selected score adds in: for
        // example, names scoring 10 and -4 plus a category scoring 6 give 12. The sum is not
        // clamped.
        if (this.attitudeAgentDefinition.AttitudeModifierNames != null)
        {
            foreach (var name in this.attitudeAgentDefinition.AttitudeModifierNames)
            {
                value += (float)this.attitude.Score.GetScoreByName(name);
            }
        }

        if (this.attitudeAgentDefinition.AttitudeModifierCategories != null)
        {
            foreach (var category in this.attitudeAgentDefinition.AttitudeModifierCategories)
            {
                value += (float)this.attitude.Score.GetScoreByCategory(category);
            }
        }

        this.ValueInit = value;
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
    }
}
