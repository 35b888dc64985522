/*
 * Simulation agent whose initial and current values are fixed at zero. ComputeInitValue and
 * ComputeValue call the base implementation and then overwrite its result with 0, and the
 * lifecycle overrides only delegate to the base class.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MoneyReferenceForGovernor : SimulationAgent
{
    // Methods
    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();
        base.ValueInit = 0f;
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();
        base.Value = 0f;
    }

    public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);
    }

    public override void Release()
    {
        base.Release();
    }

    public override void Reset()
    {
        base.Reset();
    }
}
