/*
 * Carries an empire's integer bid for winter immunity, packed as empire index and then value, both
 * 32-bit, after the base order fields. Both properties are set only by the constructor or by
 * Unpack.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderWinterImmunityBid : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderWinterImmunityBid";

	[Order.Flow(Order.Control.Computed)]
	public int EmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Computed)]
	public int Value { get; private set; }

	public OrderWinterImmunityBid(int empireIndex, int value)
	{
		this.EmpireIndex = empireIndex;
		this.Value = value;
	}

	public override StaticString Path
	{
		get
		{
			return OrderWinterImmunityBid.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.Value);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.Value = reader.ReadInt32();
	}
}
