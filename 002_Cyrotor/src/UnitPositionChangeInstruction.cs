/*
 * Records a unit moving to a new grid position: the unit GUID followed by Row and Column, which
 * Unpack reads back as two Int16 values in that order.
 */
using System;
using System.IO;

public class UnitPositionChangeInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public WorldPosition Position { get; set; }

	public UnitPositionChangeInstruction(GameEntityGUID unitGUID)
	{
		this.UnitGUID = unitGUID;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.Position.Row);
		writer.Write(this.Position.Column);
	}

	public override string ToString()
	{
		// Prints the type name from object.ToString followed by the position.
		return string.Format("{0} {1}", base.ToString(), this.Position);
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.Position = new WorldPosition(row, column);
	}
}
