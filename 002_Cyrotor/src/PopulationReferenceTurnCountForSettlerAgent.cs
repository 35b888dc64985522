/*
 * Flags a city whose food growth would turn negative under the proposed food workers: the value is
 * ValueMax when growth is below zero and 0 otherwise. Initialize binds the city, an interpreter
 * context and its empire's departments, and Reset finds the sibling FoodPopulation agent.
 * ComputeValue turns that agent's normalized value into a food worker count with a scripted
 * multiplier. Unlike PopulationReferenceTurnCountAgent, each evaluation rereads the city's
 * properties instead of using cached ones.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
 
[PersonalityRegistryPath("AI/AgentDefinition/PopulationReferenceTurnCountForSettlerAgent/", new object[]
{
 
})]
public class PopulationReferenceTurnCountForSettlerAgent : SimulationAgent
{
	private City city;
 
	private DepartmentOfIndustry departmentOfIndustry;
 
	private DepartmentOfTheInterior departmentOfTheInterior;
 
	private SimulationNormalizedAgent foodPopulationAgent;
 
	private InterpreterContext interpreterContext;
 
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
		float netCityGrowth = base.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// Starts from the city's present growth alone, with no proposal applied.
		base.ValueInit = ((netCityGrowth < 0f) ? base.ValueMax : 0f);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		float netCityGrowth = base.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// Zero growth returns 0 before the expression runs or the FoodPopulation agent is read.
		if (netCityGrowth == 0f)
		{
			base.Value = 0f;
			return;
		}
		float scriptValue = this.ComputeSimulationValue(this.interpreterContext, (base.AgentDefinition as PopulationReferenceTurnCountForSettlerAgentDefinition));
		// The normalized FoodPopulation value times the scripted number gives a proposed food
		// worker count; e.g. 0.5 times 8 is 4.
		float proposedFoodWorkers = this.foodPopulationAgent.Value * scriptValue;
		float foodPopulation = base.contextSimulationObject.GetPropertyValue(SimulationProperties.FoodPopulation);
		float foodWorkerDelta = proposedFoodWorkers - foodPopulation;
		float baseFoodPerPopulation = base.contextSimulationObject.GetPropertyValue(SimulationProperties.BaseFoodPerPopulation);
		// Example: 4 proposed against 6 current, at 3 food per population with growth 5, gives 5 -
		// 6 = -1, so Value becomes ValueMax.
		float adjustedGrowth = netCityGrowth + foodWorkerDelta * baseFoodPerPopulation;
		base.Value = ((adjustedGrowth < 0f) ? base.ValueMax : 0f);
	}
 
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountForSettlerAgentDefinition simulationInterpreterValueDefinition)
	{
		Diagnostics.Assert(context != null);
		Diagnostics.Assert(simulationInterpreterValueDefinition != null);
		// A definition without an expression, or a non-float result, yields 0, which makes the
		// proposed food worker count 0.
		if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
		{
			return 0f;
		}
		Diagnostics.Assert(context != null);
		object result = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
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
