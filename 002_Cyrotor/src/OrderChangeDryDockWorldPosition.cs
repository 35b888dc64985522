/*
 * Asks to move a city's dry dock to a new world position. The constructor rejects an invalid city
 * id and stores the position without checks.
 */
using System;
using Cyrotor;

public class OrderChangeDryDockWorldPosition : Order
{
	public OrderChangeDryDockWorldPosition(int empireIndex, GameEntityGUID cityGUID, WorldPosition worldposition) : base(empireIndex)
	{
		if (!cityGUID.IsValid)
		{
			throw new System.InvalidOperationException("city");
		}
		this.GameEntityGUID = cityGUID;
		this.WorldPosition = worldposition;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeDryDockWorldPosition";

	public GameEntityGUID GameEntityGUID { get; private set; }
	public WorldPosition WorldPosition { get; private set; }

	public override StaticString Path
	{
		get { return OrderChangeDryDockWorldPosition.AuthenticationPath; }
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)this.GameEntityGUID);
		// Row goes before column, and each is read back with ReadInt16, so both must stay 16-bit
		// for the layout to match.
		writer.Write(this.WorldPosition.Row);
		writer.Write(this.WorldPosition.Column);
	}

	public override string ToString()
	{
		// Only the city id is shown; the position is not included in the text.
		return base.ToString() + "City = " + this.GameEntityGUID;
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);

		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();

		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.WorldPosition = new WorldPosition(row, column);
	}

}
