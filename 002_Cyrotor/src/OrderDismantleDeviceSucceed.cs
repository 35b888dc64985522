/*
 * Carries an army GUID and a device GUID for one empire. Pack writes the base fields and then both
 * GUIDs as 64-bit values, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Reports that an army has finished dismantling a terraform device.
/// </summary>
public class OrderDismantleDeviceSucceed : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDismantleDeviceSucceed");

	public OrderDismantleDeviceSucceed(int empireIndex, GameEntityGUID armyGuid, GameEntityGUID deviceGuid)
		: base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
		this.DeviceGuid = deviceGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID DeviceGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDismantleDeviceSucceed.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		// The base fields go first because Unpack calls base.Unpack first and expects to find them
		// at the start of the stream.
		base.Pack(writer);
		writer.Write((ulong)this.ArmyGuid);
		writer.Write((ulong)this.DeviceGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Army comes before device, as Pack wrote them; swapping either pair would exchange the
		// two GUIDs without any error.
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.DeviceGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", army guid: {0:X8}, device guid: {1:X8}", this.ArmyGuid, this.DeviceGuid);
	}
}
