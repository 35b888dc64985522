/*
 * Records that one entity's lock on a target entity is set on or off. Pack writes the entity GUID,
 * the target GUID and the Locked flag after the base order data, and Unpack reads them back in
 * that same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderLockTarget : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderLockTarget");

	[Flow(Order.Control.ClientNotModifiable)]
	public GameEntityGUID GameEntityGUID { get; set; }

	[Flow(Order.Control.ClientNotModifiable)]
	public bool Locked { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderLockTarget.AuthenticationPath;
		}
	}

	[Flow(Order.Control.ClientNotModifiable)]
	public GameEntityGUID TargetGameEntityGUID { get; set; }

	/// <summary>
	/// guid becomes GameEntityGUID and targetGuid becomes TargetGameEntityGUID, and all three
	/// values are stored without checks.
	/// </summary>
	public OrderLockTarget(int empireIndex, GameEntityGUID guid, GameEntityGUID targetGuid, bool locked) : base(empireIndex)
	{
		this.GameEntityGUID = guid;
		this.TargetGameEntityGUID = targetGuid;
		this.Locked = locked;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GameEntityGUID);
		writer.Write(this.TargetGameEntityGUID);
		writer.Write(this.Locked);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = reader.ReadUInt64();
		this.TargetGameEntityGUID = reader.ReadUInt64();
		this.Locked = reader.ReadBoolean();
	}
}
