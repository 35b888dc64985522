/*
 * Describes an order that resets an army's go-to instruction, identified by the army's GUID, and
 * carries an optional world path across the wire. Either constructor sets the GUID. Pack and
 * Unpack must keep the same field order: the base fields first, then the GUID as a ulong, then a
 * presence flag and, only when that flag is true, the packed path.
 */
using System.IO;
using Cyrotor;

public class OrderResetGoToInstruction : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderResetGoToInstruction");

	[Flow(Order.Control.Read)]
	public GameEntityGUID GameEntityGUID { get; set; }

	/// <summary>
	/// Each instance reports the shared static path, so every order of this type resolves to the
	/// same authentication route.
	/// </summary>
	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.Write)]
	public WorldPath WorldPath { get; set; }

	/// <summary>
	/// The army GUID is taken from the instruction. A null instruction throws, and an invalid GUID
	/// only trips the diagnostic assert.
	/// </summary>
	public OrderResetGoToInstruction(int empireIndex, ArmyGoToInstruction gotoInstruction)
		: base(empireIndex)
	{
		if (gotoInstruction == null)
		{
			throw new System.ArgumentNullException("gotoInstruction");
		}
		Cyrotor.Diagnostics.Assert(gotoInstruction.ArmyGUID.IsValid);
		GameEntityGUID = gotoInstruction.ArmyGUID;
	}

	public OrderResetGoToInstruction(int empireIndex, GameEntityGUID armyGUID)
		: base(empireIndex)
	{
		// The zero GUID is the only value rejected here; any other GUID is stored unchecked.
		if (armyGUID == GameEntityGUID.Zero)
		{
			throw new System.ArgumentNullException("armyGUID");
		}
		GameEntityGUID = armyGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)GameEntityGUID);
		// A bool written before the path lets Unpack tell a null path from a packed one. For
		// example, a null path costs one byte (false) and nothing more.
		writer.Write(WorldPath != null);
		if (WorldPath != null)
		{
			WorldPath.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		bool hasWorldPath = reader.ReadBoolean();
		// When the flag is false, WorldPath is not assigned, so it keeps whatever value the
		// instance already had.
		if (hasWorldPath)
		{
			WorldPath = new WorldPath();
			WorldPath.Unpack(reader);
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", EmpireIndex, GameEntityGUID, (WorldPath != null) ? WorldPath.Destination : null);
	}
}
