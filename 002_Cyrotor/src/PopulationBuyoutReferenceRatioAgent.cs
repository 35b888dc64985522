/*
 * Turns a city's net money into a ratio against a share of its population buyout cost, clamped to
 * the agent's range. Initialize binds the city and loads personality-tuned fields. Reset disables
 * the agent for cities that cannot buy out population and finds the sibling NetCityMoney agent.
 * ComputeValue rates that agent's proposed money the same way ComputeInitValue rates the city's
 * current money.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using System;
 
[PersonalityRegistryPath("AI/AgentDefinition/PopulationBuyoutReferenceRatioAgent/", new object[]
{
 
})]
public class PopulationBuyoutReferenceRatioAgent : SimulationAgent
{
	// Share of the buyout cost used as the reference income; Initialize passes this agent with the
	// city's empire to LoadFieldAndPropertyValues, which applies personality values to fields
	// marked like this one.
	[InfluencedByPersonality]
	private float moneyIncomeBuyoutPercent = 0.33f;
 
	private City city;
 
	private SimulationNormalizedAgent netCityMoneyAgent;
 
	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
	    base.Initialize(agentDefinition, parentGroup);
		this.city = (base.ContextObject as City);
		if (this.city == null)
		{
			Diagnostics.LogError("The agent context object is not an empire");
			return;
		}
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.city.Empire, this);
	}
 
	public override void Release()
	{
		this.city = null;
		this.netCityMoneyAgent = null;
		base.Release();
	}
 
	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
		if (!DepartmentOfTheInterior.CanBuyoutPopulation(this.city))
		{
			base.Enable = false;
			return;
		}
		// Sibling agent in the same group; ComputeValue reads its UnnormalizedValue as the
		// proposed city money.
		this.netCityMoneyAgent = (base.ParentGroup.GetAgent("NetCityMoney") as SimulationNormalizedAgent);
		Diagnostics.Assert(this.netCityMoneyAgent != null);
	}
 
	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float netCityMoney = this.city.GetPropertyValue(SimulationProperties.NetCityMoney);
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float referenceIncome = this.moneyIncomeBuyoutPercent * populationBuyOutCost;
		// Zero or negative income gives 0; e.g. a cost of 300 makes the reference 99, so a net of
		// 49.5 gives 0.5.
		float incomeRatio = (netCityMoney <= 0f) ? 0f : (netCityMoney / referenceIncome);
		base.ValueInit = Math.Max(base.ValueMin, Math.Min(incomeRatio, base.ValueMax));
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		Diagnostics.Assert(this.city != null);
		Diagnostics.Assert(this.netCityMoneyAgent != null);
		float unnormalizedValue = this.netCityMoneyAgent.UnnormalizedValue;
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float referenceIncome = this.moneyIncomeBuyoutPercent * populationBuyOutCost;
		float incomeRatio = (unnormalizedValue <= 0f) ? 0f : (unnormalizedValue / referenceIncome);
		base.Value = Math.Max(base.ValueMin, Math.Min(incomeRatio, base.ValueMax));
	}
}
