using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Creates a city at a position. The client gives the position; the preprocessor fills in the
/// GUIDs of the city, its center district and its militia, the tile names, one district descriptor
/// for each of the six neighbours and the free city improvements, so that every client creates the
/// same entities.
/// </summary>
public class OrderCreateCity : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderCreateCity");

	public OrderCreateCity(int empireIndex, WorldPosition worldPosition)
		: base(empireIndex)
	{
		this.WorldPosition = worldPosition;
		this.GameEntityGUID = GameEntityGUID.Zero;
		this.DistrictEntityGUID = GameEntityGUID.Zero;
		this.MilitiaEntityGUID = GameEntityGUID.Zero;
		this.DistrictDescriptors = new DistrictDescriptor[0];
		this.FreeCityImprovements = new FreeCityImprovement[0];
	}

	[Flow(Order.Control.ReadOnly)]
	public WorldPosition WorldPosition { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public GameEntityGUID GameEntityGUID { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public GameEntityGUID DistrictEntityGUID { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public GameEntityGUID MilitiaEntityGUID { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public StaticString TerrainTypeName { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public StaticString BiomeTypeName { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public StaticString AnomalyTypeName { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public StaticString RiverTypeName { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public DistrictDescriptor[] DistrictDescriptors { get; set; }

	[Flow(Order.Control.ReadWrite)]
	public FreeCityImprovement[] FreeCityImprovements { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateCity.AuthenticationPath;
		}
	}

	/// <summary>
	/// Layout: position, the three GUIDs, the four tile names, the district descriptors and the free
	/// improvements, each list after a 16-bit count (the layout OrderColonize uses for the same
	/// lists). A null name goes out as an empty string.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
		writer.Write((ulong)this.GameEntityGUID);
		writer.Write((ulong)this.DistrictEntityGUID);
		writer.Write((ulong)this.MilitiaEntityGUID);
		OrderCreateCity.WriteName(writer, this.TerrainTypeName);
		OrderCreateCity.WriteName(writer, this.BiomeTypeName);
		OrderCreateCity.WriteName(writer, this.AnomalyTypeName);
		OrderCreateCity.WriteName(writer, this.RiverTypeName);
		if (this.DistrictDescriptors == null)
		{
			writer.Write((short)0);
		}
		else
		{
			writer.Write((short)this.DistrictDescriptors.Length);
			for (int index = 0; index < this.DistrictDescriptors.Length; index++)
			{
				writer.Write((ulong)this.DistrictDescriptors[index].GameEntityGUID);
				writer.Write((short)this.DistrictDescriptors[index].DistrictType);
				writer.Write(this.DistrictDescriptors[index].WorldPosition.Row);
				writer.Write(this.DistrictDescriptors[index].WorldPosition.Column);
				OrderCreateCity.WriteName(writer, this.DistrictDescriptors[index].TerrainTypeName);
				OrderCreateCity.WriteName(writer, this.DistrictDescriptors[index].BiomeTypeName);
				OrderCreateCity.WriteName(writer, this.DistrictDescriptors[index].AnomalyTypeName);
				OrderCreateCity.WriteName(writer, this.DistrictDescriptors[index].RiverTypeName);
			}
		}
		if (this.FreeCityImprovements == null)
		{
			writer.Write((short)0);
		}
		else
		{
			writer.Write((short)this.FreeCityImprovements.Length);
			for (int index = 0; index < this.FreeCityImprovements.Length; index++)
			{
				writer.Write((ulong)this.FreeCityImprovements[index].GameEntityGUID);
				OrderCreateCity.WriteName(writer, this.FreeCityImprovements[index].FreeCityImprovementName);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DistrictEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.MilitiaEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TerrainTypeName = new StaticString(reader.ReadString());
		this.BiomeTypeName = new StaticString(reader.ReadString());
		this.AnomalyTypeName = new StaticString(reader.ReadString());
		this.RiverTypeName = new StaticString(reader.ReadString());
		int count = reader.ReadInt16();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.DistrictDescriptors = new DistrictDescriptor[count];
		for (int index = 0; index < count; index++)
		{
			this.DistrictDescriptors[index].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
			this.DistrictDescriptors[index].DistrictType = (DistrictType)reader.ReadInt16();
			short districtRow = reader.ReadInt16();
			short districtColumn = reader.ReadInt16();
			this.DistrictDescriptors[index].WorldPosition = new WorldPosition(districtRow, districtColumn);
			this.DistrictDescriptors[index].TerrainTypeName = new StaticString(reader.ReadString());
			this.DistrictDescriptors[index].BiomeTypeName = new StaticString(reader.ReadString());
			this.DistrictDescriptors[index].AnomalyTypeName = new StaticString(reader.ReadString());
			this.DistrictDescriptors[index].RiverTypeName = new StaticString(reader.ReadString());
		}
		count = reader.ReadInt16();
		if (count < 0)
		{
			throw new InvalidDataException("Negative element count.");
		}
		this.FreeCityImprovements = new FreeCityImprovement[count];
		for (int index = 0; index < count; index++)
		{
			this.FreeCityImprovements[index].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
			this.FreeCityImprovements[index].FreeCityImprovementName = new StaticString(reader.ReadString());
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, position: {1}", this.GameEntityGUID, this.WorldPosition);
	}

	private static void WriteName(BinaryWriter writer, StaticString name)
	{
		writer.Write(name != null ? name.ToString() : string.Empty);
	}

	/// <summary>
	/// A district to create around the city. A GameEntityGUID of Zero marks a neighbour that holds
	/// no district.
	/// </summary>
	public struct DistrictDescriptor
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public DistrictType DistrictType { get; set; }

		public WorldPosition WorldPosition { get; set; }

		public StaticString TerrainTypeName { get; set; }

		public StaticString BiomeTypeName { get; set; }

		public StaticString AnomalyTypeName { get; set; }

		public StaticString RiverTypeName { get; set; }
	}

	/// <summary>
	/// A city improvement the new city gets for free, with the GUID it is created with.
	/// </summary>
	public struct FreeCityImprovement
	{
		public GameEntityGUID GameEntityGUID { get; set; }

		public StaticString FreeCityImprovementName { get; set; }
	}
}
