/*
 * Carries a militia update for a city: the city GUID, an optional list of militia unit GUIDs, and
 * a Create flag that the constructor sets to true. The unit list may be null, in which case Pack
 * writes a count of 0, so after Unpack the list is an empty array rather than null.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.Xml.XPath;

public class OrderUpdateMilitia : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpdateMilitia";

	public GameEntityGUID CityGuid { get; set; }

	/// <summary>
	/// Not set by the constructor; assign it before sending if units are to be listed.
	/// </summary>
	public GameEntityGUID[] MilitiaUnitGuid { get; set; }

	public bool Create { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderUpdateMilitia.AuthenticationPath;
		}
	}

	public OrderUpdateMilitia(int empireIndex, GameEntityGUID cityGuid) : base(empireIndex)
	{
		this.CityGuid = cityGuid;
		this.Create = true;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		if (this.MilitiaUnitGuid != null)
		{
			writer.Write(this.MilitiaUnitGuid.Length);
			for (int i = 0; i < this.MilitiaUnitGuid.Length; i++)
			{
				writer.Write((ulong)this.MilitiaUnitGuid[i]);
			}
		}
		else
		{
			// A null list is written as count 0 so the layout stays count, GUIDs, flag, which is
			// what Unpack expects.
			writer.Write(0);
		}
		writer.Write(this.Create);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = (GameEntityGUID)reader.ReadUInt64();
		// Each GUID is 8 bytes, so on a seekable stream the count is checked against 8 × count
		// remaining bytes.
		int guidCount = OrderUpdateMilitia.ReadCount(reader, 8);
		this.MilitiaUnitGuid = new GameEntityGUID[guidCount];
		for (int i = 0; i < guidCount; i++)
		{
			this.MilitiaUnitGuid[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		this.Create = reader.ReadBoolean();
	}

	/// <summary>
	/// Throws InvalidDataException for a negative count, or for a count whose minimum size exceeds
	/// the remaining bytes of a seekable stream.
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
}
