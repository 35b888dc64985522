/*
 * Lists the GUIDs of units to immolate, given directly or built from an array of units. On the
 * wire it is a count in network byte order followed by 8-byte GUIDs, the same layout as the
 * force-shift order. Unpack checks the count against the rest of the stream before allocating.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderImmolateUnits : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderImmolateUnits");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID[] ImmolateUnitGuids
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderImmolateUnits.AuthenticationPath;
		}
	}

	public OrderImmolateUnits(int empireIndex, GameEntityGUID[] immolatingUnitGuids) : base(empireIndex)
	{
		this.ImmolateUnitGuids = immolatingUnitGuids;
	}

	public OrderImmolateUnits(int empireIndex, Unit[] immolatingUnitGuids) : base(empireIndex)
	{
		this.ImmolateUnitGuids = new GameEntityGUID[immolatingUnitGuids.Length];
		for (int i = 0; i < immolatingUnitGuids.Length; i++)
		{
			this.ImmolateUnitGuids[i] = immolatingUnitGuids[i].GUID;
		}
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(System.Net.IPAddress.HostToNetworkOrder(this.ImmolateUnitGuids.Length));
		for (int i = 0; i < this.ImmolateUnitGuids.Length; i++)
		{
			writer.Write(this.ImmolateUnitGuids[i]);
		}
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = System.Net.IPAddress.NetworkToHostOrder(reader.ReadInt32());
		OrderImmolateUnits.CheckCount(reader, unitCount, 8);
		this.ImmolateUnitGuids = new GameEntityGUID[unitCount];
		for (int i = 0; i < this.ImmolateUnitGuids.Length; i++)
		{
			this.ImmolateUnitGuids[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// A count that cannot fit in the bytes left throws EndOfStreamException; for example, with 20
	/// bytes left at 8 bytes each (20/8 = 2), a count of 3 fails. On a stream that cannot seek,
	/// only the negative check applies.
	/// </summary>
	private static void CheckCount(System.IO.BinaryReader reader, int count, int elementSize)
	{
		if (count < 0)
		{
			throw new System.IO.InvalidDataException("Negative element count.");
		}
		System.IO.Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
		{
			throw new System.IO.EndOfStreamException();
		}
	}
}
