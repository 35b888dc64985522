/*
 * Keeps both its initial and current value at 0 on every evaluation and reads no simulation state;
 * its other overrides only forward to the base class.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
 
public class PrestigeReferenceForGovernor : SimulationAgent
{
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
}
