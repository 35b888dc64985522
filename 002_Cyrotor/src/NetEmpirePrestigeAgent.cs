using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System;
using UnityEngine;
 
/// <summary>
/// Same scheme as the money agent, applied to prestige: current net prestige placed between the
/// bounds reachable by reassigning workers.
/// </summary>
public class NetEmpirePrestigeAgent : SimulationNormalizedAgent
{
	private Empire empire;

	private SimulationNormalizedAgent[] netEmpirePointAgents;
 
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
		this.netEmpirePointAgents = null;
		base.Release();
	}
 
	public override void Reset()
	{
		AgentGroupPath agentGroupPath = new AgentGroupPath("ResourceEvaluationAmas/CityAgentGroup");
		Agent[] validatedAgents = agentGroupPath.GetValidatedAgents(base.ParentGroup, "NetCityEmpirePoint");
		// Missing city agents give an empty array, leaving both bounds equal to the empire's own
		// prestige and hence a zero range.
		this.netEmpirePointAgents = ((validatedAgents != null) ? Array.ConvertAll<Agent, SimulationNormalizedAgent>(validatedAgents, (Agent agent) => agent as SimulationNormalizedAgent) : new SimulationNormalizedAgent[0]);
		Diagnostics.Assert(this.netEmpirePointAgents != null);
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
	}
 
	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		Diagnostics.Assert(this.netEmpirePointAgents != null);
		float propertyValue = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float propertyValue2 = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			float propertyValue3 = city.GetPropertyValue(SimulationProperties.CityPointPopulation);
			float propertyValue4 = city.GetPropertyValue(SimulationProperties.BaseCityPointPerPopulation);
			float propertyValue5 = city.GetPropertyValue(SimulationProperties.Workers);
			// Lowest bound drops all prestige from workers on that resource, e.g. 10 - 2 * 3 = 4.
			num += propertyValue2 - propertyValue3 * propertyValue4;
			num2 += propertyValue2;
			// Highest bound puts every worker on prestige, e.g. 10 + (5 - 2) * 3 = 19.
			num3 += propertyValue2 + (propertyValue5 - propertyValue3) * propertyValue4;
		}
		// Prestige from outside the listed cities shifts both bounds by the same amount, so the
		// range width comes from workers only.
		float num4 = propertyValue - num2;
		base.MinimumValue = num + num4;
		base.MaximumValue = num3 + num4;
		float num5 = base.MaximumValue - base.MinimumValue;
		// Below this threshold the range counts as zero; init is skipped to avoid the division on
		// the next line.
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
		Diagnostics.Assert(this.netEmpirePointAgents != null);
		float num = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			Diagnostics.Assert(simulationNormalizedAgent != null);
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float propertyValue = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			// Sum of proposed per-city changes; a city agent at its current value adds nothing.
			num += simulationNormalizedAgent.UnnormalizedValue - propertyValue;
		}
		float propertyValue2 = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float num2 = propertyValue2 + num;
		float num3 = base.MaximumValue - base.MinimumValue;
		Diagnostics.Assert(Math.Abs(num3) > 1.401298E-45f);
		base.Value = Mathf.Clamp((num2 - base.MinimumValue) / num3, base.ValueMin, base.ValueMax);
	}
}
