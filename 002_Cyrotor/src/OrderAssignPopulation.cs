using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Sets how a city's population is spread over its population properties. The names and the values
/// go in pairs: PopulationValues[i] is the new base value of PopulationNames[i], and the values must
/// add up to the city's current total.
/// </summary>
public class OrderAssignPopulation : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderAssignPopulation");

	public OrderAssignPopulation(int empireIndex, GameEntityGUID cityGuid, StaticString[] populationNames, float[] populationValues)
		: base(empireIndex)
	{
		if (populationNames == null)
		{
			throw new ArgumentNullException("populationNames");
		}
		if (populationValues == null)
		{
			throw new ArgumentNullException("populationValues");
		}
		if (populationNames.Length != populationValues.Length)
		{
			throw new ArgumentException("There must be one population value for each population name.", "populationValues");
		}

		this.CityGuid = cityGuid;
		this.PopulationNames = populationNames;
		this.PopulationValues = populationValues;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public StaticString[] PopulationNames { get; private set; }

	[Flow(Order.Control.Write)]
	public float[] PopulationValues { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderAssignPopulation.AuthenticationPath;
		}
	}

	/// <summary>
	/// Layout: city GUID, the pair count, then each name followed by its value.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		writer.Write(this.PopulationNames.Length);
		for (int index = 0; index < this.PopulationNames.Length; index++)
		{
			writer.Write(this.PopulationNames[index].ToString());
			writer.Write(this.PopulationValues[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.PopulationNames = new StaticString[count];
		this.PopulationValues = new float[count];
		for (int index = 0; index < count; index++)
		{
			this.PopulationNames[index] = new StaticString(reader.ReadString());
			this.PopulationValues[index] = reader.ReadSingle();
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, population names: {1}", this.CityGuid, this.PopulationNames.Length);
	}
}
