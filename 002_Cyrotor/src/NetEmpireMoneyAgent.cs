/*
 * Scores an AI major empire's net money on the agent's normalized scale, using the per-city agents
 * named NetCityMoney under ResourceEvaluationAmas/CityAgentGroup. Initialize takes the empire from
 * the AI player context object. Reset collects the city agents, and ComputeInitValue fixes the
 * money bounds and the starting value. ComputeValue reuses those bounds to score the money the
 * city agents currently propose. Reset must run before either compute method, since both loop over
 * the collected array.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System;
using UnityEngine;
 
public class NetEmpireMoneyAgent : SimulationNormalizedAgent
{
	private Empire empire;

	/// <summary>
	/// City-level agents whose context object is expected to be a City; Reset fills this, and it is
	/// an empty array rather than null when the lookup fails.
	/// </summary>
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
		// A null lookup becomes an empty array, so the compute loops run zero times instead of
		// dereferencing null; entries that are not a SimulationNormalizedAgent become null through
		// the cast.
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
		float netEmpireMoney = this.empire.GetPropertyValue(SimulationProperties.NetEmpireMoney);
		float minimumMoney = 0f;
		float citiesNetMoney = 0f;
		float maximumMoney = 0f;
		for (int i = 0; i < this.netMoneyAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netMoneyAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float netCityMoney = city.GetPropertyValue(SimulationProperties.NetCityMoney);
			float dustPopulation = city.GetPropertyValue(SimulationProperties.DustPopulation);
			float baseDustPerPopulation = city.GetPropertyValue(SimulationProperties.BaseDustPerPopulation);
			float workers = city.GetPropertyValue(SimulationProperties.Workers);
			// The lower bound drops every dust worker's output and the upper bound moves every
			// worker onto dust; e.g. net 10, dust population 2, base 3 and workers 5 give 4 and
			// 19.
			minimumMoney += netCityMoney - dustPopulation * baseDustPerPopulation;
			citiesNetMoney += netCityMoney;
			maximumMoney += netCityMoney + (workers - dustPopulation) * baseDustPerPopulation;
		}
		// Money the cities do not explain (empire net minus the sum of city nets) shifts both
		// bounds equally; with an empire net of 25 and that one city this is 15, so the range is
		// [19, 34].
		float nonCityMoney = netEmpireMoney - citiesNetMoney;
		base.MinimumValue = minimumMoney + nonCityMoney;
		base.MaximumValue = maximumMoney + nonCityMoney;
		float valueRange = base.MaximumValue - base.MinimumValue;
		// Equal bounds would divide by zero below, so ValueInit is not assigned on this path.
		if (Math.Abs(valueRange) <= float.Epsilon)
		{
			Diagnostics.LogWarning("The agent property range value need to be positive for agent {0} (simulation object {1}).", new object[]
			{
				base.definition.Name,
				(base.contextSimulationObject == null) ? StaticString.Empty : base.contextSimulationObject.Name
			});
			return;
		}
		// Example: (25 - 19) / 15 = 0.4.
		float initValue = (netEmpireMoney - base.MinimumValue) / valueRange;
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
		Diagnostics.Assert(this.netMoneyAgents != null);
		float proposedMoneyDelta = 0f;
		for (int i = 0; i < this.netMoneyAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netMoneyAgents[i];
			Diagnostics.Assert(simulationNormalizedAgent != null);
			City city = simulationNormalizedAgent.ContextObject as City;
			Diagnostics.Assert(city != null);
			float netCityMoney = city.GetPropertyValue(SimulationProperties.NetCityMoney);
			// Each city agent's UnnormalizedValue is its proposed net money, so its difference
			// from the city's current net is how far that proposal would move empire money.
			proposedMoneyDelta += simulationNormalizedAgent.UnnormalizedValue - netCityMoney;
		}
		float netEmpireMoney = this.empire.GetPropertyValue(SimulationProperties.NetEmpireMoney);
		float projectedNetEmpireMoney = netEmpireMoney + proposedMoneyDelta;
		float valueRange = base.MaximumValue - base.MinimumValue;
		Diagnostics.Assert(Math.Abs(valueRange) > float.Epsilon);
		// Uses the bounds fixed by ComputeInitValue; e.g. a proposal of 16 for the city above adds
		// 6, giving (31 - 19) / 15 = 0.8 before clamping.
		base.Value = Mathf.Clamp((projectedNetEmpireMoney - base.MinimumValue) / valueRange, base.ValueMin, base.ValueMax);
	}
}
