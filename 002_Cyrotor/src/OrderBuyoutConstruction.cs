/*
 * Asks to buy out a construction in a given city for an empire. The buyout cost is not set by the
 * constructor, so it starts at 0, and it is carried after the two ids.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderBuyoutConstruction : Order
{
	public OrderBuyoutConstruction(int empireIndex, GameEntityGUID cityGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
		ContextGUID = cityGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutConstruction";

	public GameEntityGUID ContextGUID { get; private set; }
	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderBuyoutConstruction.AuthenticationPath; }
	}

	public float BuyoutCost { get; set; }

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, contruction guid: {1:X8}, buyout cost: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.BuyoutCost);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The construction id is written before the city id, the reverse of the constructor's
		// argument order; Unpack reads them in this same order.
		writer.Write((UInt64)ConstructionGameEntityGUID);
		writer.Write((UInt64)ContextGUID);
		writer.Write(BuyoutCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		BuyoutCost = reader.ReadSingle();
	}
}
