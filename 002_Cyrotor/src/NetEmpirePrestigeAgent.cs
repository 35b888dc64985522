/*
 * Scores an AI major empire's net empire points on the agent's normalized scale, using the
 * per-city agents named NetCityEmpirePoint under ResourceEvaluationAmas/CityAgentGroup. Initialize
 * resolves the empire from the AI player. Reset gathers the city agents, and ComputeInitValue sets
 * the bounds from each city's point-population workers and computes the starting value.
 * ComputeValue reuses those bounds to score the points the city agents propose. Reset must fill
 * the city array before either compute method runs.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System;
using UnityEngine;
 
public class NetEmpirePrestigeAgent : SimulationNormalizedAgent
{
	private Empire empire;

	/// <summary>
	/// One entry per city agent found by Reset, each expected to have a City as context object;
	/// empty rather than null when the lookup fails.
	/// </summary>
	private SimulationNormalizedAgent[] netEmpirePointAgents;
 
	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
	    base.Initialize(agentDefinition, parentGroup);
        AIPlayer_MajorEmpire aiPlayer = base.ContextObject as AIPlayer_MajorEmpire;
		if (aiPlayer == null)
		{
			Diagnostics.LogError("The agent context object is not an ai player.");
			return;
		}
		this.empire = aiPlayer.MajorEmpire;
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
		// The empty-array fallback lets the loops below run zero times on a failed lookup.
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
		float netEmpirePoint = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float lowestBound = 0f;
		float currentCitiesPrestige = 0f;
		float highestBound = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent cityAgent = this.netEmpirePointAgents[i];
			City city = cityAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float netCityEmpirePoint = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			float cityPointPopulation = city.GetPropertyValue(SimulationProperties.CityPointPopulation);
			float pointPerPopulation = city.GetPropertyValue(SimulationProperties.BaseCityPointPerPopulation);
			float workers = city.GetPropertyValue(SimulationProperties.Workers);
			// The lowest bound has no workers on points and the highest puts every worker on
			// points; e.g. net 8, point population 1, 2 per population and 4 workers give 6 and
			// 14.
			lowestBound += netCityEmpirePoint - cityPointPopulation * pointPerPopulation;
			currentCitiesPrestige += netCityEmpirePoint;
			highestBound += netCityEmpirePoint + (workers - cityPointPopulation) * pointPerPopulation;
		}
		// Points earned outside cities shift both bounds; with an empire net of 20 and that city,
		// 12 is added, giving [18, 26] and an initial value of (20 - 18) / 8 = 0.25.
		float outsidePrestige = netEmpirePoint - currentCitiesPrestige;
		base.MinimumValue = lowestBound + outsidePrestige;
		base.MaximumValue = highestBound + outsidePrestige;
		float range = base.MaximumValue - base.MinimumValue;
		// Equal bounds would divide by zero, so ValueInit is left unassigned on this path.
		if (Math.Abs(range) <= float.Epsilon)
		{
			Diagnostics.LogWarning("The agent property range value need to be positive for agent {0} (simulation object {1}).", new object[]
			{
				base.definition.Name,
				(base.contextSimulationObject == null) ? StaticString.Empty : base.contextSimulationObject.Name
			});
			return;
		}
		float initValue = (netEmpirePoint - base.MinimumValue) / range;
		if (initValue < base.ValueMin || initValue > base.ValueMax)
		{
			Diagnostics.LogWarning("The agent {3} init value is out of agent range {0} not in [{1},{2}]. it will be clamped.", new object[]
			{
				initValue,
				base.ValueMin,
				base.ValueMax,
				base.definition.Name
			});
		}
		base.ValueInit = Mathf.Clamp(initValue, base.ValueMin, base.ValueMax);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		Diagnostics.Assert(this.netEmpirePointAgents != null);
		float proposedChange = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent cityAgent = this.netEmpirePointAgents[i];
			Diagnostics.Assert(cityAgent != null);
			City city = cityAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float netCityEmpirePoint = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			// Sums how far each city agent's proposed points differ from that city's current net.
			proposedChange += cityAgent.UnnormalizedValue - netCityEmpirePoint;
		}
		float netEmpirePoint = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float proposedNetEmpirePoint = netEmpirePoint + proposedChange;
		float range = base.MaximumValue - base.MinimumValue;
		Diagnostics.Assert(Math.Abs(range) > float.Epsilon);
		// Example: a proposal of 12 for the city above adds 4, so (24 - 18) / 8 = 0.75, then it is
		// clamped to [ValueMin, ValueMax].
		base.Value = Mathf.Clamp((proposedNetEmpirePoint - base.MinimumValue) / range, base.ValueMin, base.ValueMax);
	}
}
