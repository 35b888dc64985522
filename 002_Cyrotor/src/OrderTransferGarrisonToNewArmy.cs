/*
 * Carries a request to split units out of a garrison into a new army and serializes it as a fixed
 * sequence of fields. Callers supply the garrison GUID, the unit GUIDs, the spawn position, a tag
 * and, optionally, a destination. ArmyGuid is not set by either constructor but is still packed.
 * Pack and Unpack must use the same field order: army GUID, army position, garrison GUID, leader
 * flag, unit count and GUIDs, tag, then destination. The seafaring and solitary single-unit orders
 * derive from this class and reuse the same wire layout.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;

public class OrderTransferGarrisonToNewArmy : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderTransferGarrisonToNewArmy";

	[Order.Flow(Order.Control.Changeable)]
	public StaticString Tag { get; private set; }

	[Order.Flow(Order.Control.ChangeableByTarget)]
	public GameEntityGUID ArmyGuid { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public WorldPosition ArmyWorldPosition { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID GarrisonGuid { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public bool GenerateArmyLeader { get; set; }

	[Order.Flow(Order.Control.Changeable)]
	public WorldPosition GoToDestination { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderTransferGarrisonToNewArmy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Changeable)]
	public GameEntityGUID[] TransferedUnitGUIDs { get; set; }

	/// <summary>
	/// Stores the arguments as given; transferedUnitGuids must be non-null by the time Pack runs,
	/// because Pack reads its Length.
	/// </summary>
	public OrderTransferGarrisonToNewArmy(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID[] transferedUnitGuids, WorldPosition armyPosition, WorldPosition gotoDestination, StaticString tag, bool generateArmyLeader = false) : base(empireIndex)
	{
		this.GarrisonGuid = cityGuid;
		this.TransferedUnitGUIDs = transferedUnitGuids;
		this.ArmyWorldPosition = armyPosition;
		this.GenerateArmyLeader = generateArmyLeader;
		this.Tag = tag;
		this.GoToDestination = gotoDestination;
	}

	/// <summary>
	/// Overload for orders with no destination: it forwards WorldPosition.Invalid as
	/// GoToDestination.
	/// </summary>
	public OrderTransferGarrisonToNewArmy(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID[] transferedUnitGuids, WorldPosition armyPosition, StaticString tag, bool generateArmyLeader = false) : this(empireIndex, cityGuid, transferedUnitGuids, armyPosition, WorldPosition.Invalid, tag, generateArmyLeader)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// ArmyGuid is written even though no constructor sets it, so it carries whatever was
		// assigned after construction.
		writer.Write((ulong)this.ArmyGuid);
		writer.Write(this.ArmyWorldPosition.Row);
		writer.Write(this.ArmyWorldPosition.Column);
		writer.Write((ulong)this.GarrisonGuid);
		writer.Write(this.GenerateArmyLeader);
		// The count comes before the GUIDs so Unpack knows how many 8-byte values follow; three
		// units write the 4-byte value 3 and then 24 bytes.
		writer.Write(this.TransferedUnitGUIDs.Length);
		for (int i = 0; i < this.TransferedUnitGUIDs.Length; i++)
		{
			writer.Write((ulong)this.TransferedUnitGUIDs[i]);
		}
		writer.Write(this.Tag);
		writer.Write(this.GoToDestination.Row);
		writer.Write(this.GoToDestination.Column);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = (GameEntityGUID)reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.ArmyWorldPosition = new WorldPosition(row, column);
		this.GarrisonGuid = (GameEntityGUID)reader.ReadUInt64();
		this.GenerateArmyLeader = reader.ReadBoolean();
		// ReadCount checks the count against 8 bytes per GUID before the array is allocated.
		int unitCount = OrderTransferGarrisonToNewArmy.ReadCount(reader, 8);
		this.TransferedUnitGUIDs = new GameEntityGUID[unitCount];
		for (int j = 0; j < this.TransferedUnitGUIDs.Length; j++)
		{
			this.TransferedUnitGUIDs[j] = (GameEntityGUID)reader.ReadUInt64();
		}
		this.Tag = new StaticString(reader.ReadString());
		row = reader.ReadInt16();
		column = reader.ReadInt16();
		this.GoToDestination = new WorldPosition(row, column);
	}

	/// <summary>
	/// Reads a 32-bit element count and rejects it if it is negative or, on seekable streams, if
	/// its minimum payload exceeds the bytes left. The product is computed as long so a large count
	/// cannot overflow int: 300,000,000 × 8 is 2.4 billion, which is above int.MaxValue. For
	/// example, a count of 10 with 8-byte elements needs 80 bytes, so it throws when only 50
	/// remain. Non-seekable streams skip the length check.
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
		// Placeholders map to args indexes 0 to 6; the units slot is a comma-joined list of GUID
		// strings.
		string format = ", empire: {0}, units {1}, from: {2}, to: {3} at {4}, tag: {5}, generate leader: {6}";
		object[] args = new object[7];
		args[0] = this.EmpireIndex;
		List<GameEntityGUID> units = this.TransferedUnitGUIDs.ToList<GameEntityGUID>();
		args[1] = units.ToString((GameEntityGUID input) => input.ToString(), ",", string.Empty);
		args[2] = this.GarrisonGuid;
		args[3] = this.ArmyGuid;
		args[4] = this.ArmyWorldPosition;
		args[5] = this.Tag;
		args[6] = this.GenerateArmyLeader;
		return result + string.Format(format, args);
	}
}
