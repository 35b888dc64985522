/*
 * Carries one village position for an empire. Pack writes the base fields, then the row and the
 * column, and Unpack rebuilds the position from those two values.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Turns the village at a position against its converter.
/// </summary>
public class OrderDissentVillage : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderDissentVillage");

	public OrderDissentVillage(int empireIndex, WorldPosition villagePosition)
		: base(empireIndex)
	{
		this.VillageWorldPosition = villagePosition;
	}

	[Flow(Order.Control.Write)]
	public WorldPosition VillageWorldPosition { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDissentVillage.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.VillageWorldPosition.Row);
		writer.Write(this.VillageWorldPosition.Column);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Row is read before column, the order Pack wrote them in, each as a 16-bit integer, and
		// then both go into a new WorldPosition.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.VillageWorldPosition = new WorldPosition(row, column);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", village: {0}", this.VillageWorldPosition);
	}
}
