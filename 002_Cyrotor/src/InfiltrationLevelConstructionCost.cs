using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
/// <summary>
/// Charges InfiltrationPoint for NumberOfInfiltrateLevel levels, worked out from the object's
/// Population and CityGrowthStock. It is never instant and is always paid on completion.
/// </summary>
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

	/// <summary>
	/// Without a simulation object there is no cost.
	/// </summary>
	public float GetValue()
	{
		return 0f;
	}

	public float GetValue(SimulationObject simulationObject)
	{
		float propertyValue = simulationObject.GetPropertyValue(SimulationProperties.Population);
		float propertyValue2 = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float num = propertyValue - this.NumberOfInfiltrateLevel;
		// When the cost reaches or exceeds the current level, float.MaxValue is returned.
		if (num <= 0f)
		{
			return 3.40282347E+38f;
		}
		float num2 = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, propertyValue + 1f);
		float num3 = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, propertyValue);
		// Fraction of the way from the current level's threshold to the next one. For example,
		// thresholds 100 and 150 with a stock of 120 give 0.4.
		float num4 = (propertyValue2 - num3) / (num2 - num3);
		float num5 = DepartmentOfIntelligence.ComputeInfiltrateLevelInInfiltratePointStock(simulationObject, num);
		// The target stock is the lowered level's threshold, moved that same fraction toward the
		// current threshold. The 0.01 leaves the remaining stock just above the target.
		float num6 = num5 + num4 * (num3 - num5);
		num6 += 0.01f;
		return propertyValue2 - num6;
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
