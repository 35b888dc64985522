/*
 * Records where a unit appears: the unit GUID, then the spawn position's Row and Column, read back
 * as two Int16 values in that order. Both methods are virtual, so a subclass can extend the
 * layout.
 */
using System;
using System.IO;

public class UnitSpawnInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public WorldPosition SpawnPosition { get; set; }

	public UnitSpawnInstruction(GameEntityGUID unitGUID)
	{
		this.UnitGUID = unitGUID;
	}

	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.SpawnPosition.Row);
		writer.Write(this.SpawnPosition.Column);
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.SpawnPosition = new WorldPosition(row, column);
	}
}
