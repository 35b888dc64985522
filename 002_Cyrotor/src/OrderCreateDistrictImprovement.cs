/*
 * Carries a district-improvement request from one client to the others as a message. The
 * constructor checks its two required arguments and fills the fixed fields. Pack turns the whole
 * order into bytes after the base Order fields, and Unpack rebuilds it from those bytes in the
 * same order. The static helpers give every position one two-value layout and reject negative list
 * counts. They serve the order's own position and every position and count inside the two lists. A
 * field added to Pack has to be read back at the same point in Unpack, or every later field is
 * read from the wrong bytes.
 */
using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Builds a finished district improvement on one of a city's exploitations or on its camp. The
/// department gives the city, the improvement and the position; the preprocessor fills in the
/// district type, the resource on migration, the armies that leave an upgraded camp, the GUID of the
/// exploitation that replaces the camp and the exploitations an extension claims around it.
/// </summary>
public class OrderCreateDistrictImprovement : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderCreateDistrictImprovement");

	public OrderCreateDistrictImprovement(int empireIndex, City city, ConstructibleElement constructibleElement, WorldPosition worldPosition)
		: base(empireIndex)
	{
		// Both checks run before either argument is touched. A null therefore gives an
		// ArgumentNullException that names the parameter, rather than a NullReferenceException on
		// city.GUID or constructibleElement.Name.
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}
		if (constructibleElement == null)
		{
			throw new ArgumentNullException("constructibleElement");
		}

		this.CityGameEntityGUID = city.GUID;
		this.ConstructibleElementName = constructibleElement.Name;
		this.WorldPosition = worldPosition;
		// These start as empty or zero values rather than null, so an order that was never filled
		// in still packs: an empty string, a Zero GUID and two counts of 0.
		this.ResourceOnMigration = StaticString.Empty;
		this.ExploitationFromCampGUID = GameEntityGUID.Zero;
		this.CampTransferData = new CampGarrisonTransferData[0];
		this.DistrictTypeExploitationDescriptors = new DistrictTypeExploitationDescriptor[0];
	}

	/// <summary>
	/// The city, the improvement and the position have private setters, so only the constructor and
	/// Unpack assign them. The fields from DistrictType on have public setters and are meant to be
	/// set after construction.
	/// </summary>
	[Flow(Order.Control.ReadOnly)]
	public GameEntityGUID CityGameEntityGUID { get; private set; }

	[Flow(Order.Control.ReadOnly)]
	public StaticString ConstructibleElementName { get; private set; }

	[Flow(Order.Control.ReadOnly)]
	public WorldPosition WorldPosition { get; private set; }

	[Flow(Order.Control.ReadWrite)]
	public DistrictType DistrictType { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public StaticString ResourceOnMigration { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public GameEntityGUID ExploitationFromCampGUID { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public CampGarrisonTransferData[] CampTransferData { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public DistrictTypeExploitationDescriptor[] DistrictTypeExploitationDescriptors { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateDistrictImprovement.AuthenticationPath;
		}
	}

	/// <summary>
	/// Layout: city, improvement name, position, district type, resource on migration, the camp
	/// exploitation GUID, then the camp transfers and the exploitation descriptors, each list after
	/// a 32-bit count (a null list goes out as 0). A null string goes out as an empty one.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGameEntityGUID);
		writer.Write(this.ConstructibleElementName.ToString());
		OrderCreateDistrictImprovement.WritePosition(writer, this.WorldPosition);
		writer.Write((short)this.DistrictType);
		// ResourceOnMigration may be null here and goes out as an empty string. Unpack always
		// builds a StaticString from what it reads, so after a round trip this field is never
		// null.
		writer.Write(this.ResourceOnMigration != null ? this.ResourceOnMigration.ToString() : string.Empty);
		writer.Write((ulong)this.ExploitationFromCampGUID);
		// These list counts are 32-bit Int32 values and are read back through ReadCount;
		// OrderCreateCity writes its lists with 16-bit counts instead.
		if (this.CampTransferData == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.CampTransferData.Length);
			for (int index = 0; index < this.CampTransferData.Length; index++)
			{
				CampGarrisonTransferData transferData = this.CampTransferData[index];
				writer.Write((ulong)transferData.ArmyGUID);
				OrderCreateDistrictImprovement.WritePosition(writer, transferData.WorldPosition);
				OrderCreateDistrictImprovement.WritePosition(writer, transferData.WorldPositionToArmy);
				// A transfer with no unit list is written with a count of 0, so Unpack returns it
				// with an empty array rather than null. Example: with 16-bit coordinates, a
				// transfer of two units takes 8 bytes of army GUID, 8 bytes for its two positions,
				// a 4-byte count and 16 bytes of unit GUIDs, 36 bytes in all.
				GameEntityGUID[] unitGUIDs = transferData.UnitsGUIDs ?? new GameEntityGUID[0];
				writer.Write(unitGUIDs.Length);
				for (int unitIndex = 0; unitIndex < unitGUIDs.Length; unitIndex++)
				{
					writer.Write((ulong)unitGUIDs[unitIndex]);
				}
			}
		}
		if (this.DistrictTypeExploitationDescriptors == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.DistrictTypeExploitationDescriptors.Length);
			for (int index = 0; index < this.DistrictTypeExploitationDescriptors.Length; index++)
			{
				DistrictTypeExploitationDescriptor descriptor = this.DistrictTypeExploitationDescriptors[index];
				writer.Write((ulong)descriptor.GameEntityGUID);
				OrderCreateDistrictImprovement.WritePosition(writer, descriptor.WorldPosition);
				// The names go out in the order terrain, anomaly, biome, river, not in
				// OrderCreateCity's terrain, biome, anomaly, river; Unpack reads them in this same
				// order. A null name comes back as an empty string.
				writer.Write(descriptor.TerrainTypeName ?? string.Empty);
				writer.Write(descriptor.AnomalyTypeName ?? string.Empty);
				writer.Write(descriptor.BiomeTypeName ?? string.Empty);
				writer.Write(descriptor.RiverTypeName ?? string.Empty);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ConstructibleElementName = new StaticString(reader.ReadString());
		this.WorldPosition = OrderCreateDistrictImprovement.ReadPosition(reader);
		this.DistrictType = (DistrictType)reader.ReadInt16();
		this.ResourceOnMigration = new StaticString(reader.ReadString());
		this.ExploitationFromCampGUID = (GameEntityGUID)reader.ReadUInt64();
		// Each count is checked before its array is allocated, so a negative count stops the read
		// with InvalidDataException.
		int count = OrderCreateDistrictImprovement.ReadCount(reader);
		this.CampTransferData = new CampGarrisonTransferData[count];
		for (int index = 0; index < count; index++)
		{
			// The struct is filled in a local copy and stored into the array whole once all its
			// fields, including its own unit list, have been read.
			CampGarrisonTransferData transferData = default(CampGarrisonTransferData);
			transferData.ArmyGUID = (GameEntityGUID)reader.ReadUInt64();
			transferData.WorldPosition = OrderCreateDistrictImprovement.ReadPosition(reader);
			transferData.WorldPositionToArmy = OrderCreateDistrictImprovement.ReadPosition(reader);
			int unitCount = OrderCreateDistrictImprovement.ReadCount(reader);
			transferData.UnitsGUIDs = new GameEntityGUID[unitCount];
			for (int unitIndex = 0; unitIndex < unitCount; unitIndex++)
			{
				transferData.UnitsGUIDs[unitIndex] = (GameEntityGUID)reader.ReadUInt64();
			}
			this.CampTransferData[index] = transferData;
		}
		count = OrderCreateDistrictImprovement.ReadCount(reader);
		this.DistrictTypeExploitationDescriptors = new DistrictTypeExploitationDescriptor[count];
		for (int index = 0; index < count; index++)
		{
			DistrictTypeExploitationDescriptor descriptor = default(DistrictTypeExploitationDescriptor);
			descriptor.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
			descriptor.WorldPosition = OrderCreateDistrictImprovement.ReadPosition(reader);
			descriptor.TerrainTypeName = reader.ReadString();
			descriptor.AnomalyTypeName = reader.ReadString();
			descriptor.BiomeTypeName = reader.ReadString();
			descriptor.RiverTypeName = reader.ReadString();
			this.DistrictTypeExploitationDescriptors[index] = descriptor;
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, improvement: {1}, position: {2}", this.CityGameEntityGUID, this.ConstructibleElementName, this.WorldPosition);
	}

	private static void WritePosition(BinaryWriter writer, WorldPosition worldPosition)
	{
		writer.Write(worldPosition.Row);
		writer.Write(worldPosition.Column);
	}

	/// <summary>
	/// Reads the row and then the column as 16-bit values, so WritePosition must write the same two
	/// values in the same order and at that width.
	/// </summary>
	private static WorldPosition ReadPosition(BinaryReader reader)
	{
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		return new WorldPosition(row, column);
	}

	/// <summary>
	/// Used for all three counts in Unpack: the camp transfers, each transfer's units and the
	/// exploitation descriptors. A negative value, from a corrupt or misaligned stream, ends the
	/// read with InvalidDataException before any array allocation is attempted.
	/// </summary>
	private static int ReadCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		return count;
	}

	/// <summary>
	/// Units of an upgraded camp that leave it as a new army, and the tile the army appears on.
	/// </summary>
	public struct CampGarrisonTransferData
	{
		public GameEntityGUID ArmyGUID { get; set; }

		/// <summary>
		/// This list may be null when the struct is built in code; Pack writes a null list as a
		/// count of 0.
		/// </summary>
		public GameEntityGUID[] UnitsGUIDs { get; set; }

		public WorldPosition WorldPosition { get; set; }

		public WorldPosition WorldPositionToArmy { get; set; }
	}

	/// <summary>
	/// An exploitation district that an extension claims on a neighbouring tile.
	/// </summary>
	public struct DistrictTypeExploitationDescriptor
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public WorldPosition WorldPosition { get; set; }

		public string TerrainTypeName { get; set; }

		public string AnomalyTypeName { get; set; }

		public string BiomeTypeName { get; set; }

		public string RiverTypeName { get; set; }
	}
}
