/*
 * Records a unit's death and the unit that killed it as two GUIDs, written and read in the order
 * unit then killer. Pack and Unpack are virtual, so a subclass can append fields after these two.
 */
using System;
using System.IO;

public class UnitPerformDeathInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public GameEntityGUID KillerUnitGUID { get; private set; }

	public UnitPerformDeathInstruction(GameEntityGUID unitGUID, GameEntityGUID killerUnitGUID)
	{
		this.UnitGUID = unitGUID;
		this.KillerUnitGUID = killerUnitGUID;
	}

	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.KillerUnitGUID);
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		this.KillerUnitGUID = reader.ReadUInt64();
	}
}
