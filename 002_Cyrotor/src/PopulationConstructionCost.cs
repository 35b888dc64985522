/*
 * Expresses a cost in population, charged as city growth, that is never instant and is applied on
 * completion. TransformPopulationCostToGrowth converts a population amount into the growth stock
 * to remove. It does this by mapping the current fractional progress between growth limits onto
 * the same interval at the lowered population. Only the simulation-object GetValue uses it, and
 * the other overloads return 0.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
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

	public static float TransformPopulationCostToGrowth(SimulationObject simulationObject, float populationCost)
	{
		float population = simulationObject.GetPropertyValue(SimulationProperties.Population);
		float growthStock = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float remainingPopulation = population - populationCost;
		// A cost equal to or above the current population yields float.MaxValue.
		if (remainingPopulation <= 0f)
		{
			return float.MaxValue;
		}
		float nextGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, population + 1f);
		float currentGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, population);
		// Fraction of the way from the current growth limit to the next one: limits 100 and 200
		// with a stock of 150 give 0.5.
		float growthProgress = (growthStock - currentGrowthLimit) / (nextGrowthLimit - currentGrowthLimit);
		float remainingGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, remainingPopulation);
		float remainingNextGrowthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(simulationObject, remainingPopulation + 1f);
		// Applies the same fraction to the interval above the lowered population: limits 40 and 70
		// give 40 + 0.5 * 30 = 55.
		float targetGrowthStock = remainingGrowthLimit + growthProgress * (remainingNextGrowthLimit - remainingGrowthLimit);
		// The 0.01 margin makes the target 55.01, so a stock of 150 costs 94.99 and the remaining
		// stock sits just above the interpolated point.
		targetGrowthStock += 0.01f;
		return growthStock - targetGrowthStock;
	}

	public IConstructionCost Clone()
	{
		return new PopulationConstructionCost(this.PopulationValue);
	}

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
