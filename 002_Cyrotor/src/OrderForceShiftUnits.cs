/*
 * Lists the GUIDs of units to force-shift for one empire. The list can be given directly or built
 * from an array of units. On the wire it is framed as a count followed by 8-byte GUIDs.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Net;

public class OrderForceShiftUnits : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderForceShiftUnits");

	[Order.Flow(Order.Control.Enforce)]
	public GameEntityGUID[] ShiftingUnitGuids
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderForceShiftUnits.AuthenticationPath;
		}
	}

	public OrderForceShiftUnits(int empireIndex, GameEntityGUID[] shiftingUnitGuids) : base(empireIndex)
	{
		this.ShiftingUnitGuids = shiftingUnitGuids;
	}

	public OrderForceShiftUnits(int empireIndex, Unit[] shiftingUnitGuids) : base(empireIndex)
	{
		this.ShiftingUnitGuids = new GameEntityGUID[shiftingUnitGuids.Length];
		for (int i = 0; i < shiftingUnitGuids.Length; i++)
		{
			this.ShiftingUnitGuids[i] = shiftingUnitGuids[i].GUID;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The count is converted to network byte order here and converted back in Unpack; the
		// GUIDs themselves are written without conversion.
		writer.Write(IPAddress.HostToNetworkOrder(this.ShiftingUnitGuids.Length));
		for (int i = 0; i < this.ShiftingUnitGuids.Length; i++)
		{
			writer.Write(this.ShiftingUnitGuids[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		OrderForceShiftUnits.CheckCount(reader, unitCount, 8);
		this.ShiftingUnitGuids = new GameEntityGUID[unitCount];
		for (int i = 0; i < this.ShiftingUnitGuids.Length; i++)
		{
			this.ShiftingUnitGuids[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Throws on a negative count. On a seekable stream it also throws when the bytes left cannot
	/// hold count elements; for example, 40 bytes left at 8 bytes each allows at most 5, so a count
	/// of 6 fails before any array is allocated.
	/// </summary>
	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		Stream stream = reader.BaseStream;
		if (stream != null && stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
		{
			throw new EndOfStreamException();
		}
	}
}
