/*
 * Carries the GUID of the army to remove. The constructor stores it, Pack writes it as a 64-bit
 * value right after the base fields, and Unpack reads it back from that same place.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Removes an army of the empire from the game.
/// </summary>
public class OrderDestroyArmy : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderDestroyArmy");

	public OrderDestroyArmy(int empireIndex, GameEntityGUID armyGuid)
		: base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyArmy.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads exactly one UInt64 after the base fields, so any field added here must also
		// be read there, in the same order.
		writer.Write((ulong)this.ArmyGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", army guid: {0:X8}", this.ArmyGuid);
	}
}
