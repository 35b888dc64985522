/*
 * Extends the go-to order with the GUID of a defender to attack. The attacker is the moving
 * entity, and only the given path's destination is passed to the base. The defender GUID is packed
 * after all the base go-to fields.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndAttack : OrderGoTo
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndAttack");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID DefenderGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndAttack.AuthenticationPath;
		}
	}

	public OrderGoToAndAttack(int empireIndex, GameEntityGUID attackerGuid, GameEntityGUID defenderGuid, WorldPath worldPath) : base(empireIndex, attackerGuid, worldPath.Destination)
	{
		this.DefenderGUID = defenderGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefenderGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefenderGUID = reader.ReadUInt64();
	}
}
