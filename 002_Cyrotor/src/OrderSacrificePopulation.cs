/*
 * Describes an order naming a city by GUID, together with a growth value that the constructor
 * leaves at its default. Pack writes the GUID and then the float, and Unpack reads them back in
 * that order.
 */
using System.IO;
using Cyrotor;

public class OrderSacrificePopulation : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSacrificePopulation");

	[Flow(Order.Control.Read)]
	public GameEntityGUID CityGuid { get; set; }

	public float GrowthNeeded { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// GrowthNeeded is not set by this constructor and stays 0 until it is assigned or unpacked.
	/// </summary>
	public OrderSacrificePopulation(int empireIndex, GameEntityGUID cityGuid)
		: base(empireIndex)
	{
		CityGuid = cityGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CityGuid);
		writer.Write(GrowthNeeded);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CityGuid = (GameEntityGUID)reader.ReadUInt64();
		GrowthNeeded = reader.ReadSingle();
	}
}
