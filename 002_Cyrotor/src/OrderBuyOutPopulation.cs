/*
 * Names one city by GUID for a population buyout; Pack and Unpack move that GUID as a single
 * unsigned 64-bit value after the base order's fields, so the two must stay in step.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Buys the next population point of a city.
/// </summary>
public class OrderBuyOutPopulation : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderBuyOutPopulation");

	public OrderBuyOutPopulation(int empireIndex, GameEntityGUID cityGuid)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderBuyOutPopulation.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Read back in the width Pack wrote, after the base fields.
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}", this.CityGuid);
	}
}
