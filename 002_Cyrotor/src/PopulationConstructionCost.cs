using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
/// <summary>
/// Charges CityGrowth for PopulationValue population points. It is never instant and is always paid
/// on completion.
/// </summary>
public class PopulationConstructionCost : IConstructionCost, IBinarySerializable
{
	[XmlIgnore]
	public bool Instant
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public bool InstantOnCompletion
	{
		get
		{
			return true;
		}
	}

	[XmlIgnore]
	public StaticString ResourceName
	{
		get
		{
			return DepartmentOfTheTreasury.Resources.CityGrowth;
		}
	}

	[XmlText]
	public float PopulationValue { get; set; }

	public PopulationConstructionCost()
	{
	}

	public PopulationConstructionCost(float populationValue)
	{
		this.PopulationValue = populationValue;
	}

	/// <summary>
	/// Turns a population cost into a growth-stock amount that keeps the city's fractional progress
	/// toward its next point. For example, population 5 with limits 100 and 150 and a stock of 120
	/// gives a fraction of 0.4. A cost of 2 with limits 40 and 70 at 3 and 4 gives a target of
	/// 52.01, so the cost is 67.99.
	/// </summary>
	public static float TransformPopulationCostToGrowth(SimulationObject simulationObject, float populationCost)
	{
		float propertyValue = simulationObject.GetPropertyValue(SimulationProperties.Population);
		float propertyValue2 = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float num = propertyValue - populationCost;
		// A cost equal to or above the current population returns float.MaxValue.
		if (num <= 0f)
		{
			return 3.40282347E+38f;
		}
		float num2 = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, propertyValue + 1f);
		float num3 = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, propertyValue);
		float num4 = (propertyValue2 - num3) / (num2 - num3);
		float num5 = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, num);
		float num6 = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, num + 1f);
		float num7 = num5 + num4 * (num6 - num5);
		// The 0.01 keeps the remaining stock just above the target limit.
		num7 += 0.01f;
		return propertyValue2 - num7;
	}

	public IConstructionCost Clone()
	{
		return new PopulationConstructionCost(this.PopulationValue);
	}

	/// <summary>
	/// Without a simulation object there is no cost.
	/// </summary>
	public float GetValue()
	{
		return 0f;
	}

	public float GetValue(SimulationObject simulationObject)
	{
		return PopulationConstructionCost.TransformPopulationCostToGrowth(simulationObject, this.PopulationValue);
	}

	public float GetValue(InterpreterContext context)
	{
		return 0f;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.PopulationValue = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.PopulationValue);
	}
}
