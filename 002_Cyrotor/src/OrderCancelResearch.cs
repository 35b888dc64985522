/*
 * Asks to cancel a research item by its id for an empire. The id is the only field after the base
 * payload and is not checked on construction.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderCancelResearch : Order
{
	public OrderCancelResearch(int empireIndex, GameEntityGUID constructionGUID) : base(empireIndex)
	{
		ConstructionGameEntityGUID = constructionGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderCancelResearch";

	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get { return OrderCancelResearch.AuthenticationPath; }
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Written as a 64-bit value and read back with ReadUInt64 in Unpack.
		writer.Write((UInt64)ConstructionGameEntityGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", research guid: {0:X8}", this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
