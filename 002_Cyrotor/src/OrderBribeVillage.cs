/*
 * Carries an army's bribe of a village: the constructor records the instigator, the village
 * position and the action name, and Pack and Unpack move these with the action points as one fixed
 * sequence after the base order's fields, so both methods must keep the same field order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// An army bribes the village at a position through one of its actions.
/// </summary>
public class OrderBribeVillage : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderBribeVillage");

	public OrderBribeVillage(int empireIndex, GameEntityGUID instigatorGuid, WorldPosition villagePosition, StaticString armyActionName)
		: base(empireIndex)
	{
		this.InstigatorGUID = instigatorGuid;
		this.VillageWorldPosition = villagePosition;
		// Pack calls ToString on the name, so it is never left null.
		this.ArmyActionName = armyActionName ?? StaticString.Empty;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID InstigatorGUID { get; private set; }

	[Flow(Order.Control.Write)]
	public WorldPosition VillageWorldPosition { get; private set; }

	[Flow(Order.Control.Write)]
	public StaticString ArmyActionName { get; private set; }

	/// <summary>
	/// Settable after construction and not a constructor argument, so it stays 0 unless the sender
	/// assigns it before packing.
	/// </summary>
	[Flow(Order.Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBribeVillage.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.InstigatorGUID);
		// Row is written before column, and Unpack reads them back as two Int16 values in this
		// same order.
		writer.Write(this.VillageWorldPosition.Row);
		writer.Write(this.VillageWorldPosition.Column);
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.VillageWorldPosition = new WorldPosition(row, column);
		this.ArmyActionName = new StaticString(reader.ReadString());
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
	}

	public override string ToString()
	{
		// The action name and the action points are left out of this text.
		return base.ToString() + string.Format(", instigator guid: {0:X8}, village: {1}", this.InstigatorGUID, this.VillageWorldPosition);
	}
}
