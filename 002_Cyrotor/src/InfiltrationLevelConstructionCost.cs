/*
 * Expresses a cost of a number of levels, charged in infiltration points, that is never instant
 * and is applied on completion. Only the simulation-object GetValue computes anything, and the
 * other overloads return 0. That overload turns the level count into an amount to take from the
 * object's CityGrowthStock. It interpolates between thresholds so that the fractional progress
 * toward the next level is carried over.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
public class InfiltrationLevelConstructionCost : IConstructionCost, IBinarySerializable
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
			return DepartmentOfTheTreasury.Resources.InfiltrationPoint;
		}
	}

	[XmlText]
	public float NumberOfInfiltrateLevel { get; set; }

	public InfiltrationLevelConstructionCost()
	{
	}

	public InfiltrationLevelConstructionCost(float numberOfInfiltrateLevel)
	{
		this.NumberOfInfiltrateLevel = numberOfInfiltrateLevel;
	}

	public IConstructionCost Clone()
	{
		return new InfiltrationLevelConstructionCost(this.NumberOfInfiltrateLevel);
	}

	public float GetValue()
	{
		return 0f;
	}

	public float GetValue(SimulationObject simulationObject)
	{
		float population = simulationObject.GetPropertyValue(SimulationProperties.Population);
		float growthStock = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float loweredLevel = population - this.NumberOfInfiltrateLevel;
		// If removing the levels would leave a population of zero or less, float.MaxValue is
		// returned as the cost.
		if (loweredLevel <= 0f)
		{
			return float.MaxValue;
		}
		float nextLevelThreshold = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, population + 1f);
		float currentLevelThreshold = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, population);
		// How far the stock sits between the current and next thresholds: thresholds 100 and 200
		// with a stock of 150 give 0.5.
		float progressFraction = (growthStock - currentLevelThreshold) / (nextLevelThreshold - currentLevelThreshold);
		float loweredLevelThreshold = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, loweredLevel);
		// Interpolates from the lowered threshold toward the current threshold by that fraction: a
		// lowered threshold of 40, a current threshold of 100 and a fraction of 0.5 give 70.
		float targetStock = loweredLevelThreshold + progressFraction * (currentLevelThreshold - loweredLevelThreshold);
		// With the 0.01 margin the target becomes 70.01, so a stock of 150 costs 79.99, and the
		// stock left after paying sits just above the interpolated point.
		targetStock += 0.01f;
		return growthStock - targetStock;
	}

	public float GetValue(InterpreterContext context)
	{
		return 0f;
	}

	public void Deserialize(BinaryReader reader)
	{
		this.NumberOfInfiltrateLevel = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.NumberOfInfiltrateLevel);
	}
}
