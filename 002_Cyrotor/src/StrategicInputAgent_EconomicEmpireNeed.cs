/*
 * A strategic input that sets its initial value to 0 on every computation, after running the base
 * computation. Initialize keeps the network entity's empire and reports an error through
 * Diagnostics if there is none.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;

public class StrategicInputAgent_EconomicEmpireNeed : StrategicInputAgent
{
    // Fields
    private Empire empire;
    
    // Methods
    public StrategicInputAgent_EconomicEmpireNeed()
    {
    }
    
    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        this.InitialValue = 0f;
    }
    
    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = base.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
        }
    }
}
