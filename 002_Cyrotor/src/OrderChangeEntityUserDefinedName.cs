/*
 * Order from an empire to rename a game entity. It derives from the local Order class, whose Pack
 * writes the empire index in network byte order after the framework fields. The layout is
 * therefore base fields, empire index, the entity GUID as 64 bits, then the name as a
 * length-prefixed string. Unpack reads them back in that order, and Pack needs a non-null name.
 */
using System.IO;
using Cyrotor;

public class OrderChangeEntityUserDefinedName : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheInterior/OrderChangeEntityUserDefinedName";

	public OrderChangeEntityUserDefinedName(int empireIndex, GameEntityGUID gameEntityGUID, string userDefinedName) : base(empireIndex)
	{
		this.GameEntityGUID = gameEntityGUID;
		this.UserDefinedName = userDefinedName;
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public GameEntityGUID GameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeEntityUserDefinedName.AuthenticationPath;
		}
	}

	[Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.SetByClient)]
	public string UserDefinedName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GameEntityGUID);
		writer.Write(this.UserDefinedName);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, game entity guid: {1} user defined name: {2}", this.EmpireIndex, this.GameEntityGUID, this.UserDefinedName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.UserDefinedName = reader.ReadString();
	}
}
