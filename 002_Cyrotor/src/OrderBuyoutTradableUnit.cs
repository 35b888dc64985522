/*
 * Extends the tradable buyout for units with a destination id, a spawn location and the id of a
 * newly spawned army, all written after the base tradable fields.
 */
using System;

public class OrderBuyoutTradableUnit : OrderBuyoutTradable
{
	public OrderBuyoutTradableUnit(int empireIndex, ulong tradableUID, float quantity, GameEntityGUID destination) : base(empireIndex, tradableUID, quantity)
	{
		Destination = destination;
		// The spawn location starts as WorldPosition.Invalid and is still packed as its row and
		// column while unset.
		this.SpawnLocation = WorldPosition.Invalid;
	}

	[Flow(Control.Write)]
	public GameEntityGUID Destination { get; set; }
	[Flow(Control.Read)]
	public WorldPosition SpawnLocation { get; set; }
	[Flow(Control.Read)]
	public GameEntityGUID SpawnNewArmyGUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((UInt64)Destination);
		writer.Write(this.SpawnLocation.Row);
		writer.Write(this.SpawnLocation.Column);
		writer.Write((UInt64)this.SpawnNewArmyGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", tradable unit uid: {0:X8}, quantity: {1}, destination: {2:X8}", this.TradableUID, this.Quantity, this.Destination);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		Destination = (GameEntityGUID)reader.ReadUInt64();

		// Row and column are read as 16-bit values, so WorldPosition's Row and Column must stay
		// short for Pack's writes to match.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.SpawnLocation = new WorldPosition(row, column);

		SpawnNewArmyGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
