/*
 * Carries an army, a start-or-stop flag and a target GUID. The three-argument constructor chains
 * to the four-argument one with the flag set to false. Pack and Unpack move the army, the flag and
 * the target in that order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Starts an army aspirating a point of interest, or stops it.
/// </summary>
public class OrderToggleAspirate : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderToggleAspirate");

	/// <summary>
	/// Stops the army's aspiration of the target.
	/// </summary>
	public OrderToggleAspirate(int empireIndex, GameEntityGUID armyGuid, GameEntityGUID targetGuid)
		: this(empireIndex, armyGuid, false, targetGuid)
	{
	}

	/// <summary>
	/// True starts on the target, false stops.
	/// </summary>
	public OrderToggleAspirate(int empireIndex, GameEntityGUID armyGuid, bool toggleState, GameEntityGUID targetGuid)
		: base(empireIndex)
	{
		// Both constructors end here, so all three properties are always set; the shorter form
		// sets the flag to false.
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
			return OrderToggleAspirate.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// After the base fields this writes 8 + 1 + 8 = 17 bytes: the army GUID, the flag as one
		// byte, then the target GUID.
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
		return base.ToString() + string.Format(", army guid: {0:X8}, state: {1}, target guid: {2:X8}", this.ArmyGuid, this.ToggleState, this.TargetGuid);
	}
}
