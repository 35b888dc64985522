/*
 * Scores how many turns a city needs to reach its next population point against an ideal turn
 * count that comes from a scripted expression. ComputeInitValue reads the city's food population,
 * base food per population, net growth and growth limits, caches them with the ideal, and sets the
 * initial value. ComputeValue reuses those cached numbers with the food population proposed by the
 * sibling FoodPopulation agent. ComputeInitValue must run before ComputeValue, and Reset before
 * both.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
using UnityEngine;
 
[PersonalityRegistryPath("AI/AgentDefinition/PopulationReferenceTurnCountAgent/", new object[]
{
 
})]
public class PopulationReferenceTurnCountAgent : SimulationAgent
{
	// Multiplies the ideal turn count to give the normalizing range; Initialize loads it from the
	// empire personality.
	[InfluencedByPersonality]
	private float rangeRatio = 1f;

	// A snapshot written by ComputeInitValue, as are currentFoodpopulation, netCityGrowth,
	// growthAmountToReachNextPopulation and idealNumberOfTurnToReachNextPopulation; ComputeValue
	// reads them without refreshing them.
	private float baseFoodPerPop;
 
	private City city;
 
	private float currentFoodpopulation;
 
	private DepartmentOfIndustry departmentOfIndustry;
 
	private DepartmentOfTheInterior departmentOfTheInterior;
 
	private SimulationNormalizedAgent foodPopulationAgent;
 
	private float growthAmountToReachNextPopulation;
 
	private float idealNumberOfTurnToReachNextPopulation;
 
	// Wraps the city's simulation object; the ideal-turn expression is evaluated against it.
	private InterpreterContext interpreterContext;
 
	private float netCityGrowth;
 
	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		this.city = (base.ContextObject as City);
		if (this.city == null)
		{
			Diagnostics.LogError("The agent context object is not a city");
			return;
		}
		this.interpreterContext = new InterpreterContext(base.contextSimulationObject);
		Diagnostics.Assert(this.city.Empire != null);
		this.departmentOfTheInterior = this.city.Empire.GetAgency<DepartmentOfTheInterior>();
		Diagnostics.Assert(this.departmentOfTheInterior != null);
		this.departmentOfIndustry = this.city.Empire.GetAgency<DepartmentOfIndustry>();
		Diagnostics.Assert(this.departmentOfIndustry != null);
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.city.Empire, this);
	}
 
	public override void Release()
	{
		this.city = null;
		this.departmentOfIndustry = null;
		this.departmentOfTheInterior = null;
		this.foodPopulationAgent = null;
		this.interpreterContext = null;
		base.Release();
	}
 
	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
		if (this.departmentOfTheInterior == null)
		{
			Diagnostics.LogError("The agent {0} can't get the department of the interior.", new object[]
			{
				base.Name
			});
			base.Enable = false;
			return;
		}
		Diagnostics.Assert(base.ParentGroup != null);
		this.foodPopulationAgent = (base.ParentGroup.GetAgent("FoodPopulation") as SimulationNormalizedAgent);
		Diagnostics.Assert(this.foodPopulationAgent != null);
	}
 
	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		Diagnostics.Assert(this.departmentOfTheInterior != null);
		Diagnostics.Assert(base.contextSimulationObject != null);
		this.currentFoodpopulation = base.contextSimulationObject.GetPropertyValue(SimulationProperties.FoodPopulation);
		this.baseFoodPerPop = base.contextSimulationObject.GetPropertyValue(SimulationProperties.BaseFoodPerPopulation);
		this.netCityGrowth = base.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		float increaseGrowthLimit;
		float decreaseGrowthLimit;
		this.departmentOfTheInterior.GetGrowthLimits(this.city.GetPropertyValue(SimulationProperties.Population), out decreaseGrowthLimit, out increaseGrowthLimit);
		// Growth still needed between the two limits for the current population; e.g. limits of
		// 100 and 160 give 60.
		this.growthAmountToReachNextPopulation = increaseGrowthLimit - decreaseGrowthLimit;
		// Non-positive growth never reaches the next point, so a very large turn count stands in,
		// which clamps to ValueMax when the range is positive.
		float turnsToReachNextPopulation = (this.netCityGrowth <= 0f) ? 2.14748365E+09f : (this.growthAmountToReachNextPopulation / this.netCityGrowth);
		this.idealNumberOfTurnToReachNextPopulation = this.ComputeSimulationValue(this.interpreterContext, (base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition));
		float valueRange = this.rangeRatio * this.idealNumberOfTurnToReachNextPopulation;
		// Positive when growth is slower than ideal and negative when it is faster; at 10 growth
		// per turn the 60 takes 6 turns, and an ideal of 5 with rangeRatio 1 gives (6 - 5) / 5 =
		// 0.2.
		float normalizedValue = (turnsToReachNextPopulation - this.idealNumberOfTurnToReachNextPopulation) / valueRange;
		base.ValueInit = Mathf.Clamp(normalizedValue, base.ValueMin, base.ValueMax);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		Diagnostics.Assert(this.foodPopulationAgent != null);
		Diagnostics.Assert(base.contextSimulationObject != null);
		float unnormalizedValue = this.foodPopulationAgent.UnnormalizedValue;
		float foodWorkerDelta = unnormalizedValue - this.currentFoodpopulation;
		// Each extra food worker adds baseFoodPerPop growth; e.g. a proposal of 4 against a
		// current 3, at 5 food per population, raises growth from 10 to 15.
		float projectedGrowth = this.netCityGrowth + foodWorkerDelta * this.baseFoodPerPop;
		float turnsToReachNextPopulation = (projectedGrowth <= 0f) ? float.MaxValue : (this.growthAmountToReachNextPopulation / projectedGrowth);
		float valueRange = this.rangeRatio * this.idealNumberOfTurnToReachNextPopulation;
		// The example then needs 4 turns, giving (4 - 5) / 5 = -0.2 before clamping.
		float normalizedValue = (turnsToReachNextPopulation - this.idealNumberOfTurnToReachNextPopulation) / valueRange;
		base.Value = Mathf.Clamp(normalizedValue, base.ValueMin, base.ValueMax);
	}
 
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountAgentDefinition simulationInterpreterValueDefinition)
	{
		Diagnostics.Assert(context != null);
		Diagnostics.Assert(simulationInterpreterValueDefinition != null);
		// A definition without an expression, or one that does not yield a float, gives an ideal
		// of 0.
		if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
		{
			return 0f;
		}
		Diagnostics.Assert(context != null);
		object result = Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
		if (result == null || !(result is float))
		{
			Diagnostics.LogWarning("The interpreter has return an incorrect value. InitialValue={0}.", new object[]
			{
				simulationInterpreterValueDefinition.SerializableInterpreterValue
			});
			return 0f;
		}
		return (float)result;
	}
}
