/*
 * Carries the GUID of the camp to destroy. Pack appends it as a 64-bit value after the base Order
 * fields, and Unpack reads it back at the same offset.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Destroys the camp of one of the empire's cities.
/// </summary>
public class OrderDestroyCamp : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderDestroyCamp");

	public OrderDestroyCamp(int empireIndex, GameEntityGUID campGuid)
		: base(empireIndex)
	{
		this.CampGuid = campGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CampGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyCamp.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// This GUID is the only payload, 8 bytes after the base fields, and Unpack's single
		// ReadUInt64 depends on that.
		writer.Write((ulong)this.CampGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CampGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", camp guid: {0:X8}", this.CampGuid);
	}
}
