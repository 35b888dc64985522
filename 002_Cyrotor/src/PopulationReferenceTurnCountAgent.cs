using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
using UnityEngine;
 
/// <summary>
/// Scores how far a city's turns-to-grow lie from a scripted ideal turn count, in units of
/// rangeRatio times that ideal.
/// </summary>
[PersonalityRegistryPath("AI/AgentDefinition/PopulationReferenceTurnCountAgent/", new object[]
{
 
})]
public class PopulationReferenceTurnCountAgent : SimulationAgent
{
	[InfluencedByPersonality]
	private float rangeRatio = 1f;

	private float baseFoodPerPop;
 
	private City city;
 
	private float currentFoodpopulation;
 
	private DepartmentOfIndustry departmentOfIndustry;
 
	private DepartmentOfTheInterior departmentOfTheInterior;
 
	private SimulationNormalizedAgent foodPopulationAgent;
 
	private float growthAmountToReachNextPopulation;
 
	private float idealNumberOfTurnToReachNextPopulation;
 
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
		float num;
		float num2;
		// The limits bound the current population step; their difference is the growth still
		// needed for the next one.
		this.departmentOfTheInterior.GetGrowthLimits(this.city.GetPropertyValue(SimulationProperties.Population), out num2, out num);
		this.growthAmountToReachNextPopulation = num - num2;
		// Zero or negative growth counts as never growing, a huge turn count that clamps to
		// ValueMax.
		float num3 = (this.netCityGrowth <= 0f) ? 2.14748365E+09f : (this.growthAmountToReachNextPopulation / this.netCityGrowth);
		// An empty or non-float script yields 0, which makes the divisor below zero.
		this.idealNumberOfTurnToReachNextPopulation = this.ComputeSimulationValue(this.interpreterContext, (base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition));
		float num4 = this.rangeRatio * this.idealNumberOfTurnToReachNextPopulation;
		// Example: 12 turns against an ideal of 8 with ratio 1 gives (12 - 8) / 8 = 0.5.
		float num5 = (num3 - this.idealNumberOfTurnToReachNextPopulation) / num4;
		base.ValueInit = Mathf.Clamp(num5, base.ValueMin, base.ValueMax);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		Diagnostics.Assert(this.foodPopulationAgent != null);
		Diagnostics.Assert(base.contextSimulationObject != null);
		float unnormalizedValue = this.foodPopulationAgent.UnnormalizedValue;
		// Figures cached at init are reused here; only the proposed food worker count changes the
		// growth.
		float num = unnormalizedValue - this.currentFoodpopulation;
		// Each extra food worker adds its base food, e.g. growth 5 plus 2 workers at 3 gives 11.
		float num2 = this.netCityGrowth + num * this.baseFoodPerPop;
		float num3 = (num2 <= 0f) ? 3.40282347E+38f : (this.growthAmountToReachNextPopulation / num2);
		float num4 = this.rangeRatio * this.idealNumberOfTurnToReachNextPopulation;
		float num5 = (num3 - this.idealNumberOfTurnToReachNextPopulation) / num4;
		base.Value = Mathf.Clamp(num5, base.ValueMin, base.ValueMax);
	}
 
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountAgentDefinition simulationInterpreterValueDefinition)
	{
		Diagnostics.Assert(context != null);
		Diagnostics.Assert(simulationInterpreterValueDefinition != null);
		if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
		{
			return 0f;
		}
		Diagnostics.Assert(context != null);
		object obj = Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
		if (obj == null || !(obj is float))
		{
			Diagnostics.LogWarning("The interpreter has return an incorrect value. InitialValue={0}.", new object[]
			{
				simulationInterpreterValueDefinition.SerializableInterpreterValue
			});
			return 0f;
		}
		return (float)obj;
	}
}
