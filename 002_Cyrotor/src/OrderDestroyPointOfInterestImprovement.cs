/*
 * Carries the GUID of the point of interest whose improvement is to be destroyed. Pack writes it
 * as a 64-bit value after the base Order fields, and Unpack reads it back in the same position.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// Destroys the improvement built on one of the empire's points of interest.
/// </summary>
public class OrderDestroyPointOfInterestImprovement : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderDestroyPointOfInterestImprovement");

	public OrderDestroyPointOfInterestImprovement(int empireIndex, GameEntityGUID pointOfInterestGuid)
		: base(empireIndex)
	{
		this.PointOfInterestGuid = pointOfInterestGuid;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID PointOfInterestGuid { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyPointOfInterestImprovement.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The GUID names the point of interest itself, not the improvement on it. It is the only
		// value added to the base fields.
		writer.Write((ulong)this.PointOfInterestGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PointOfInterestGuid = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", point of interest guid: {0:X8}", this.PointOfInterestGuid);
	}
}
