/*
 * Extends the go-to order with the name of an army action, which is packed as a string after the
 * base go-to fields and read back from the same place. The army moves to the destination of the
 * given path. The resettle order also builds on this class.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndColonize : OrderGoTo
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndColonize");

	[Order.Flow(Order.Control.Enforce)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndColonize.AuthenticationPath;
		}
	}

	public OrderGoToAndColonize(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPath worldPath) : base(empireIndex, armyGuid, worldPath.Destination)
	{
		this.ArmyActionName = armyActionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyActionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyActionName = reader.ReadString();
	}
}
