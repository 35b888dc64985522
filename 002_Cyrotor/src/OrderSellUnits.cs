/*
 * Describes an order listing unit GUIDs. They are packed as a count followed by one ulong per
 * unit, and Unpack rebuilds the array from that count.
 */
using System.IO;
using Cyrotor;

public class OrderSellUnits : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderSellUnits");

	[Flow(Order.Control.Read)]
	public GameEntityGUID[] UnitGUIDs { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// The array reference is stored as given, with no copy and no check.
	/// </summary>
	public OrderSellUnits(int empireIndex, GameEntityGUID[] unitGuids)
		: base(empireIndex)
	{
		UnitGUIDs = unitGuids;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Length is read directly here, so UnitGUIDs must not be null when Pack runs.
		writer.Write(UnitGUIDs.Length);
		for (int i = 0; i < UnitGUIDs.Length; i++)
		{
			writer.Write((ulong)UnitGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = reader.ReadInt32();
		UnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < unitCount; i++)
		{
			UnitGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
