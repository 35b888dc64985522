/*
 * Asks to enable a portable forge on one army, identified by GUID, and carries how many action
 * points to spend. Pack writes the action point count before the army GUID, and Unpack must read
 * them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderEnablePortableForgeOnArmy : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderEnablePortableForgeOnArmy");

	[Order.Flow(Order.Control.Enforce)]
	public float NumberOfActionPointsToSpend
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID ArmyGuid
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderEnablePortableForgeOnArmy.AuthenticationPath;
		}
	}

	public OrderEnablePortableForgeOnArmy(int empireIndex, GameEntityGUID armyGuid) : base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
		// Starts at -1 until a caller sets a real amount; the value is packed as it stands.
		this.NumberOfActionPointsToSpend = -1f;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyGuid = reader.ReadUInt64();
	}
}
