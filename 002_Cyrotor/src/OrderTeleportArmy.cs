/*
 * Carries an army, a destination and the action behind the teleport. The constructor sets only the
 * army and the destination. The action name, point cost and cooldown are set afterwards and must
 * be set before Pack if they are to travel with the order.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// An army teleports to a position through one of its actions; the action's point cost and
/// cooldown travel with the order.
/// </summary>
public class OrderTeleportArmy : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderTeleportArmy");

	public OrderTeleportArmy(int empireIndex, GameEntityGUID armyGuid, WorldPosition destination)
		: base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
		this.Destination = destination;
		// Pack calls ToString on the name, so it starts empty rather than null.
		this.ArmyActionName = StaticString.Empty;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID ArmyGuid { get; private set; }

	[Flow(Order.Control.Write)]
	public WorldPosition Destination { get; private set; }

	[Flow(Order.Control.Write)]
	public StaticString ArmyActionName { get; set; }

	/// <summary>
	/// Stays at 0 unless it is set after construction, and the cooldown below behaves the same way.
	/// </summary>
	[Flow(Order.Control.Write)]
	public float NumberOfActionPointsToSpend { get; set; }

	[Flow(Order.Control.Write)]
	public float ArmyActionCooldownDuration { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderTeleportArmy.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ArmyGuid);
		writer.Write(this.Destination.Row);
		writer.Write(this.Destination.Column);
		// The name is written as a length-prefixed string between the coordinates and the two
		// floats, so Unpack must read it at exactly this point.
		writer.Write(this.ArmyActionName.ToString());
		writer.Write(this.NumberOfActionPointsToSpend);
		writer.Write(this.ArmyActionCooldownDuration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.Destination = new WorldPosition(row, column);
		this.ArmyActionName = new StaticString(reader.ReadString());
		this.NumberOfActionPointsToSpend = reader.ReadSingle();
		this.ArmyActionCooldownDuration = reader.ReadSingle();
	}

	public override string ToString()
	{
		// The text shows only the army and the destination and leaves out the action name, the
		// points and the cooldown.
		return base.ToString() + string.Format(", army guid: {0:X8}, destination: {1}", this.ArmyGuid, this.Destination);
	}
}
