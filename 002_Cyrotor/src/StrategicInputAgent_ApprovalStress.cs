/*
 * A strategic input whose value grows as the approval of the least-approved city falls. Initialize
 * takes the empire from the network's entity and Load fetches its DepartmentOfTheInterior, so both
 * must run before ComputeInitialValue.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Town;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class StrategicInputAgent_ApprovalStress : StrategicInputAgent
{
    private DepartmentOfTheInterior departmentOfTheInterior;
    private Empire empire;

    public StrategicInputAgent_ApprovalStress()
    {
    }

    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        this.InitialValue = 0.0f;
        // Starts at 100, so with no cities the result is 0.
        float minimumApproval = 100f;
        for (int index = 0; index < this.departmentOfTheInterior.Cities.Count; ++index)
        {
            float propertyValue = this.departmentOfTheInterior.Cities[index].GetPropertyValue(SimulationProperties.NetCityApproval);
            if (minimumApproval > propertyValue)
                minimumApproval = propertyValue;
        }
        // Example: a lowest NetCityApproval of 40 gives 1 - 0.4 = 0.6.
        this.InitialValue = 1f - minimumApproval / 100f;
    }

    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = this.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
        }
    }

    /// <summary>
    /// Uses the empire set by Initialize, so Initialize must run first.
    /// </summary>
    public override void Load()
    {
        this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
    }
}
