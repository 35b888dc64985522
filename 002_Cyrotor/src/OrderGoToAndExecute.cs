/*
 * Extends the go-to order with an army action name and a target GUID, both appended after the base
 * go-to fields. Unlike its sibling orders, it takes the destination position directly rather than
 * a path. Pack writes the action name before the target, and Unpack reads them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndExecute : OrderGoTo
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndExecute");

	[Order.Flow(Order.Control.Enforce)]
	public StaticString ArmyActionName
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID TargetGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndExecute.AuthenticationPath;
		}
	}

	public OrderGoToAndExecute(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPosition destination, GameEntityGUID targetGuid) : base(empireIndex, armyGuid, destination)
	{
		this.ArmyActionName = armyActionName;
		this.TargetGUID = targetGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.TargetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyActionName = reader.ReadString();
		this.TargetGUID = reader.ReadUInt64();
	}
}
