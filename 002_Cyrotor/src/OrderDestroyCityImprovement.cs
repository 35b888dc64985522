/*
 * Carries the GUID of the city improvement to destroy. The constructor stores it, Pack appends it
 * as a 64-bit value after the base fields, and Unpack reads it back from the same place.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Destroys one of the empire's city improvements.
/// </summary>
public class OrderDestroyCityImprovement : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderDestroyCityImprovement");

	public OrderDestroyCityImprovement(int empireIndex, GameEntityGUID cityImprovementGuid)
		: base(empireIndex)
	{
		this.CityImprovementGuid = cityImprovementGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityImprovementGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyCityImprovement.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The GUID is the whole payload, so the packed order is the base fields plus 8 bytes,
		// which is exactly what Unpack consumes.
		writer.Write((ulong)this.CityImprovementGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityImprovementGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city improvement guid: {0:X8}", this.CityImprovementGuid);
	}
}
