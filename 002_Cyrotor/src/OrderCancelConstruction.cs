/*
 * Asks to cancel a construction within a context entity for an empire, carrying only the two ids
 * after the base payload.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderCancelConstruction : Order
{
	/// <summary>
	/// Neither id is checked here; any value, including an invalid one, is stored as given.
	/// </summary>
	public OrderCancelConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
		ContextGUID = contextGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderCancelConstruction";

	public GameEntityGUID ContextGUID { get; private set; }
	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelConstruction.AuthenticationPath; }
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", context guid: {0:X8}, contruction guid: {1:X8}", this.ContextGUID, this.ConstructionGameEntityGUID);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// As in the buyout order, the construction id goes before the context id, and Unpack must
		// read them in this order.
		writer.Write((UInt64)ConstructionGameEntityGUID);
		writer.Write((UInt64)ContextGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		ContextGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
