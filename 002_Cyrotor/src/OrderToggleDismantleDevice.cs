/*
 * Carries an army, a start-or-stop flag and the target device. Unlike the aspirate order it has
 * only the four-argument constructor, so even a stop order is built with a target GUID.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Starts an army dismantling a terraform device, or stops it.
/// </summary>
public class OrderToggleDismantleDevice : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderToggleDismantleDevice");

	/// <summary>
	/// True starts on the target, false stops.
	/// </summary>
	public OrderToggleDismantleDevice(int empireIndex, GameEntityGUID armyGuid, bool toggleState, GameEntityGUID targetGuid)
		: base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
		this.ToggleState = toggleState;
		this.TargetGuid = targetGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public bool ToggleState { get; private set; }

	[Flow(Order.Control.Write)]
	public GameEntityGUID TargetGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderToggleDismantleDevice.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The army GUID, a one-byte flag and the target GUID make 17 bytes after the base fields,
		// the same layout as the aspirate and pillage orders; Unpack reads them in this order.
		writer.Write((ulong)this.ArmyGuid);
		writer.Write(this.ToggleState);
		writer.Write((ulong)this.TargetGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ToggleState = reader.ReadBoolean();
		this.TargetGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		// All three fields appear in the text, and both GUIDs use the X8 format.
		return base.ToString() + string.Format(", army guid: {0:X8}, state: {1}, target guid: {2:X8}", this.ArmyGuid, this.ToggleState, this.TargetGuid);
	}
}
