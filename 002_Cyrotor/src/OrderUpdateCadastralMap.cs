using System;
using System.IO;
using Cyrotor;

/// <summary>
/// Connects a city to the cadastral map for a movement capacity at a position, disconnects it, or
/// (Proxy) registers a city that is about to be created.
/// </summary>
public class OrderUpdateCadastralMap : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderUpdateCadastralMap");

	/// <summary>
	/// The city, the operation, the capacity and the position are filled in afterwards.
	/// </summary>
	public OrderUpdateCadastralMap(int empireIndex)
		: base(empireIndex)
	{
		this.CityGameEntityGUID = GameEntityGUID.Zero;
		this.WorldPosition = WorldPosition.Invalid;
	}

	/// <summary>
	/// The position is filled in afterwards.
	/// </summary>
	public OrderUpdateCadastralMap(int empireIndex, City city, PathfindingMovementCapacity pathfindingMovementCapacity, CadastralMapOperation operation)
		: this(empireIndex)
	{
		if (city == null)
		{
			throw new ArgumentNullException("city");
		}

		this.CityGameEntityGUID = city.GUID;
		this.PathfindingMovementCapacity = pathfindingMovementCapacity;
		this.Operation = operation;
	}

	[Flow(Order.Control.Write)]
	public GameEntityGUID CityGameEntityGUID { get; set; }

	[Flow(Order.Control.Write)]
	public CadastralMapOperation Operation { get; set; }

	[Flow(Order.Control.Write)]
	public PathfindingMovementCapacity PathfindingMovementCapacity { get; set; }

	[Flow(Order.Control.Write)]
	public WorldPosition WorldPosition { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderUpdateCadastralMap.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGameEntityGUID);
		writer.Write((int)this.Operation);
		writer.Write((int)this.PathfindingMovementCapacity);
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Operation = (CadastralMapOperation)reader.ReadInt32();
		this.PathfindingMovementCapacity = (PathfindingMovementCapacity)reader.ReadInt32();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, operation: {1}, capacity: {2}, position: {3}", this.CityGameEntityGUID, this.Operation, this.PathfindingMovementCapacity, this.WorldPosition);
	}
}
