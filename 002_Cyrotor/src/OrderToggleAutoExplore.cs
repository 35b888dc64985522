/*
 * Carries an army GUID and an on-or-off flag for that army's automatic exploration. Pack writes
 * both after the base fields, and Unpack reads them back in the same order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Starts or stops the automatic exploration of an army.
/// </summary>
public class OrderToggleAutoExplore : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderToggleAutoExplore");

	public OrderToggleAutoExplore(int empireIndex, GameEntityGUID armyGuid, bool toggleState)
		: base(empireIndex)
	{
		// The constructor stores the flag as given and does not look at the army's current state.
		this.ArmyGuid = armyGuid;
		this.ToggleState = toggleState;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	/// <summary>
	/// True switches the state on, false switches it off.
	/// </summary>
	[Flow(Order.Control.Write)]
	public bool ToggleState { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderToggleAutoExplore.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Nine bytes follow the base fields, 8 for the GUID and one for the flag, and they are
		// read back with ReadUInt64 and then ReadBoolean.
		writer.Write((ulong)this.ArmyGuid);
		writer.Write(this.ToggleState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		this.ToggleState = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", army guid: {0:X8}, state: {1}", this.ArmyGuid, this.ToggleState);
	}
}
