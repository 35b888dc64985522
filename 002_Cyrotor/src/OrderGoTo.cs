/*
 * Moves one game entity toward a destination and serves as the base for the go-to-and-act orders,
 * which append their own fields after this class's data. Pack writes the entity GUID, the
 * destination as row and column, the pathfinding flags as an int, the world path and then the
 * estimated arrival time. Unpack reads the same sequence.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderGoTo : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoTo");

	public GameEntityGUID GameEntityGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Enforce)]
	public WorldPosition Destination
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Enforce | Order.Control.Request)]
	public WorldPath WorldPath
	{
		get;
		private set;
	}

	public PathfindingFlags Flags
	{
		get;
		set;
	}

	public double EstimatedTimeOfArrival
	{
		get;
		set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoTo.AuthenticationPath;
		}
	}

	/// <summary>
	/// The world path starts empty, and pathfinding ignores armies unless Flags is changed.
	/// </summary>
	public OrderGoTo(int empireIndex, GameEntityGUID guid, WorldPosition destination) : base(empireIndex)
	{
		this.GameEntityGUID = guid;
		this.Destination = destination;
		this.WorldPath = new WorldPath();
		this.Flags = PathfindingFlags.IgnoreArmies;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GameEntityGUID);
		writer.Write(this.Destination.Row);
		writer.Write(this.Destination.Column);
		writer.Write((int)this.Flags);
		this.WorldPath.Pack(writer);
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, origin: {2}, destination: {3}", new object[]
		{
			base.EmpireIndex,
			this.GameEntityGUID,
			this.WorldPath.Origin,
			this.WorldPath.Destination
		});
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = reader.ReadUInt64();
		// The destination comes back as two 16-bit values that are rebuilt into a WorldPosition.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.Destination = new WorldPosition(row, column);
		this.Flags = (PathfindingFlags)reader.ReadInt32();
		this.WorldPath = new WorldPath();
		this.WorldPath.Unpack(reader);
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}
}
