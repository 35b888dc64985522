using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
 
/// <summary>
/// Binary signal: ValueMax when the city would starve with the proposed food workers, otherwise 0.
/// </summary>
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
		float propertyValue = base.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// At init only the current growth is checked: shrinking cities start at ValueMax.
		base.ValueInit = ((propertyValue < 0f) ? base.ValueMax : 0f);
	}
 
	protected override void ComputeValue()
	{
		base.ComputeValue();
		float propertyValue = base.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// Zero growth returns 0 before the script runs, even though zero is not a shrinking case.
		if (propertyValue == 0f)
		{
			base.Value = 0f;
			return;
		}
		float num = this.ComputeSimulationValue(this.interpreterContext, (base.AgentDefinition as PopulationReferenceTurnCountForSettlerAgentDefinition));
		// This uses the normalized food value times the script result as a worker count, unlike
		// the sibling agent which uses the raw value.
		float num2 = this.foodPopulationAgent.Value * num;
		float propertyValue2 = base.contextSimulationObject.GetPropertyValue(SimulationProperties.FoodPopulation);
		float num3 = num2 - propertyValue2;
		float propertyValue3 = base.contextSimulationObject.GetPropertyValue(SimulationProperties.BaseFoodPerPopulation);
		// Growth adjusted for the worker change, e.g. -1 + (2 - 1) * 3 = 2, which is positive and
		// so scores 0.
		float num4 = propertyValue + num3 * propertyValue3;
		base.Value = ((num4 < 0f) ? base.ValueMax : 0f);
	}
 
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountForSettlerAgentDefinition simulationInterpreterValueDefinition)
	{
		Diagnostics.Assert(context != null);
		Diagnostics.Assert(simulationInterpreterValueDefinition != null);
		if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
		{
			return 0f;
		}
		Diagnostics.Assert(context != null);
		object obj = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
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
