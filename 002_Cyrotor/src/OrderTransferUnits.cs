/*
 * Carries a request to move specific units from one entity to another, with a flag that allows
 * teleportation. It serializes source, destination, unit count, unit GUIDs and the flag after the
 * base fields. Unpack mirrors Pack field for field and reads the unit list through ReadCount,
 * which checks the count before the array is allocated.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.XPath;
using System.Linq;

public class OrderTransferUnits : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferUnits";

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID SourceGuid { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID DestinationGuid { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderTransferUnits.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID[] TransferedUnitGuids { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public bool TeleportAllowed { get; set; }

	public OrderTransferUnits(int empireIndex, GameEntityGUID sourceGuid, GameEntityGUID destinationGuid, GameEntityGUID[] transferedUnitGuids, bool teleportAllowed = false) : base(empireIndex)
	{
		this.SourceGuid = sourceGuid;
		this.DestinationGuid = destinationGuid;
		// Stored as given; it must be non-null before Pack, which reads its Length.
		this.TransferedUnitGuids = transferedUnitGuids;
		this.TeleportAllowed = teleportAllowed;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.SourceGuid);
		writer.Write((ulong)this.DestinationGuid);
		// The length prefix lets Unpack size the array; two units write the value 2 followed by 16
		// bytes of GUIDs.
		writer.Write(this.TransferedUnitGuids.Length);
		for (int i = 0; i < this.TransferedUnitGuids.Length; i++)
		{
			writer.Write((ulong)this.TransferedUnitGuids[i]);
		}
		writer.Write(this.TeleportAllowed);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SourceGuid = (GameEntityGUID)reader.ReadUInt64();
		this.DestinationGuid = (GameEntityGUID)reader.ReadUInt64();
		// 8 is the size of each packed GUID, so a count of 5 needs at least 40 bytes left on a
		// seekable stream.
		int i = OrderTransferUnits.ReadCount(reader, 8);
		this.TransferedUnitGuids = new GameEntityGUID[i];
		for (int j = 0; j < this.TransferedUnitGuids.Length; j++)
		{
			this.TransferedUnitGuids[j] = (GameEntityGUID)reader.ReadUInt64();
		}
		this.TeleportAllowed = reader.ReadBoolean();
	}

	/// <summary>
	/// Negative counts throw, and on seekable streams count × minElementSize, computed as long,
	/// must not exceed the bytes left. Otherwise InvalidDataException is raised before any
	/// allocation happens.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		Stream stream = reader.BaseStream;
		if (stream.CanSeek && (long)count * minElementSize > stream.Length - stream.Position)
		{
			throw new InvalidDataException("Element count exceeds remaining data.");
		}
		return count;
	}

	public override string ToString()
	{
		string result = base.ToString();
		// Placeholder {4} prints the teleport flag as True or False.
		string format = ", empire: {0}, units {1}, from: {2}, to: {3}. Teleportation is '{4}'.";
		object[] args = new object[5];
		args[0] = this.EmpireIndex;
		GameEntityGUID[] units = this.TransferedUnitGuids;
		args[1] = units.ToString((GameEntityGUID input) => input.ToString(), ",", string.Empty);
		args[2] = this.SourceGuid;
		args[3] = this.DestinationGuid;
		args[4] = this.TeleportAllowed;
		return result + string.Format(format, args);
	}
}
