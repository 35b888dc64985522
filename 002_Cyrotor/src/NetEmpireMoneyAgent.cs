using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System;
using UnityEngine;
 
/// <summary>
/// Scores empire income as the position of current net money between the lowest and highest totals
/// reachable by moving workers in every city.
/// </summary>
public class NetEmpireMoneyAgent : SimulationNormalizedAgent
{
	private Empire empire;

	private SimulationNormalizedAgent[] netMoneyAgents;
 
	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
	    base.Initialize(agentDefinition, parentGroup);
        AIPlayer_MajorEmpire aIPlayer_MajorEmpire = base.ContextObject as AIPlayer_MajorEmpire;
		if (aIPlayer_MajorEmpire == null)
		{
			Diagnostics.LogError("The agent context object is not an ai player.");
			return;
		}
		this.empire = aIPlayer_MajorEmpire.MajorEmpire;
		if (this.empire == null)
		{
			Diagnostics.LogError("Can't retrieve the empire.");
			return;
		}
	}
 
	public override void Release()
	{
		this.empire = null;
		this.netMoneyAgents = null;
		base.Release();
	}
 
	public override void Reset()
	{
		AgentGroupPath agentGroupPath = new AgentGroupPath("ResourceEvaluationAmas/CityAgentGroup");
		Agent[] validatedAgents = agentGroupPath.GetValidatedAgents(base.ParentGroup, "NetCityMoney");
		// A null result becomes an empty array, so the loops below run zero times instead of
		// failing; nulls from the cast are only caught by the assert in ComputeValue.
		this.netMoneyAgents = ((validatedAgents != null) ? Array.ConvertAll<Agent, SimulationNormalizedAgent>(validatedAgents, (Agent agent) => agent as SimulationNormalizedAgent) : new SimulationNormalizedAgent[0]);
		Diagnostics.Assert(this.netMoneyAgents != null);
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
	}
 
	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		Diagnostics.Assert(this.netMoneyAgents != null);
		float propertyValue = this.empire.GetPropertyValue(SimulationProperties.NetEmpireMoney);
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		for (int i = 0; i < this.netMoneyAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netMoneyAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float propertyValue2 = city.GetPropertyValue(SimulationProperties.NetCityMoney);
			float propertyValue3 = city.GetPropertyValue(SimulationProperties.DustPopulation);
			float propertyValue4 = city.GetPropertyValue(SimulationProperties.BaseDustPerPopulation);
			float propertyValue5 = city.GetPropertyValue(SimulationProperties.Workers);
			// Lowest bound: each city loses all the money its dust workers produce, e.g. net 20
			// with 3 dust workers at 2 each gives 14.
			num += propertyValue2 - propertyValue3 * propertyValue4;
			num2 += propertyValue2;
			// Highest bound: every worker moved to dust, e.g. net 20, 5 workers, 3 on dust, 2 per
			// worker gives 20 + 2 * 2 = 24.
			num3 += propertyValue2 + (propertyValue5 - propertyValue3) * propertyValue4;
		}
		// Empire income not explained by city income (upkeep, empire-level bonuses) is added to
		// both bounds unchanged.
		float num4 = propertyValue - num2;
		base.MinimumValue = num + num4;
		base.MaximumValue = num3 + num4;
		float num5 = base.MaximumValue - base.MinimumValue;
		// With a zero range the init value is left untouched, and ComputeValue would divide by
		// zero, which its assert flags.
		if (Math.Abs(num5) <= 1.401298E-45f)
		{
			Diagnostics.LogWarning("The agent property range value need to be positive for agent {0} (simulation object {1}).", new object[]
			{
				base.definition.Name,
				(base.contextSimulationObject == null) ? StaticString.Empty : base.contextSimulationObject.Name
			});
			return;
		}
		float num6 = (propertyValue - base.MinimumValue) / num5;
		if (num6 < base.ValueMin || num6 > base.ValueMax)
		{
			Diagnostics.LogWarning("The agent {3} init value is out of agent range {0} not in [{1},{2}]. it will be clamped.", new object[]
			{
				num6,
				base.ValueMin,
				base.ValueMax,
				base.definition.Name
			});
		}
		base.ValueInit = Mathf.Clamp(num6, base.ValueMin, base.ValueMax);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		Diagnostics.Assert(this.netMoneyAgents != null);
		float num = 0f;
		for (int i = 0; i < this.netMoneyAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netMoneyAgents[i];
			Diagnostics.Assert(simulationNormalizedAgent != null);
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float propertyValue = city.GetPropertyValue(SimulationProperties.NetCityMoney);
			// Only the change each city agent proposes against its current net money is applied,
			// so empire-level income stays as it is.
			num += simulationNormalizedAgent.UnnormalizedValue - propertyValue;
		}
		float propertyValue2 = this.empire.GetPropertyValue(SimulationProperties.NetEmpireMoney);
		float num2 = propertyValue2 + num;
		float num3 = base.MaximumValue - base.MinimumValue;
		Diagnostics.Assert(Math.Abs(num3) > 1.401298E-45f);
		base.Value = Mathf.Clamp((num2 - base.MinimumValue) / num3, base.ValueMin, base.ValueMax);
	}
}
