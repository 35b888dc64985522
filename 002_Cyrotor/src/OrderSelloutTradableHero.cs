/*
 * Describes a sell-out order naming a single hero by GUID. The GUID is packed as a ulong after the
 * base sell-out fields and read back the same way.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableHero : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableHero");

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Read)]
	public GameEntityGUID GameEntityGUID { get; private set; }

	/// <summary>
	/// Quantity is not set by this constructor, so it keeps the base default unless it is assigned
	/// elsewhere.
	/// </summary>
	public OrderSelloutTradableHero(int empireIndex, GameEntityGUID gameEntityGUID)
		: base(empireIndex)
	{
		GameEntityGUID = gameEntityGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)GameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
