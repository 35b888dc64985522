/*
 * Extends the go-to order with a source army GUID and a destination army GUID, packed in that
 * order after the base go-to fields. The source army is also the moving entity given to the base
 * constructor, and the move heads to the destination of the given path.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoToAndMerge : OrderGoTo
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoToAndMerge");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID SourceGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID DestinationGUID
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndMerge.AuthenticationPath;
		}
	}

	public OrderGoToAndMerge(int empireIndex, GameEntityGUID fromArmyGuid, GameEntityGUID toArmyGuid, GameEntityGUID[] transferedUnitGuids, WorldPath worldPath) : base(empireIndex, fromArmyGuid, worldPath.Destination)
	{
		this.SourceGUID = fromArmyGuid;
		this.DestinationGUID = toArmyGuid;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.SourceGUID);
		writer.Write(this.DestinationGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SourceGUID = reader.ReadUInt64();
		this.DestinationGUID = reader.ReadUInt64();
	}
}
