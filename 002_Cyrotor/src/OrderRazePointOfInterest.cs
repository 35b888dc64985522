/*
 * Describes an empire's order to raze a point of interest, naming the instigating entity and the
 * target, and serializes those values after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRazePointOfInterest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderRazePointOfInterest";

	[Flow(Control.Client)]
	public int EmpireIndex
	{
		get;
		private set;
	}

	[Flow(Control.Client)]
	public GameEntityGUID InstigatorGUID
	{
		get;
		set;
	}

	public override StaticString Path => OrderRazePointOfInterest.AuthenticationPath;

	[Flow(Control.Client)]
	public GameEntityGUID PointOfInterestGUID
	{
		get;
		set;
	}

	public OrderRazePointOfInterest(int empireIndex, GameEntityGUID instigatorGuid, GameEntityGUID pointOfInterestGUID)
	{
		this.EmpireIndex = empireIndex;
		this.InstigatorGUID = instigatorGuid;
		this.PointOfInterestGUID = pointOfInterestGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Write order must match Unpack exactly: 32-bit empire index, then both GUIDs as 64-bit
		// unsigned values; reordering either side misreads the stream.
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.InstigatorGUID);
		writer.Write((ulong)this.PointOfInterestGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		// Base fields come first in the stream, so this call must precede the reads below.
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.InstigatorGUID = (GameEntityGUID)reader.ReadUInt64();
		this.PointOfInterestGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
