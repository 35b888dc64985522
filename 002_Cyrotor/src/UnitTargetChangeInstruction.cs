/*
 * Records a unit's new target, which is either another unit or a grid position. Pack always writes
 * both the target GUID and the position, so either constructor yields the same layout.
 */
using System;
using System.IO;

public class UnitTargetChangeInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public GameEntityGUID TargetUnitGUID { get; private set; }

	public WorldPosition TargetPosition { get; set; }

	public UnitTargetChangeInstruction(GameEntityGUID unitGUID, WorldPosition targetPosition)
	{
		this.UnitGUID = unitGUID;
		this.TargetPosition = targetPosition;
		this.TargetUnitGUID = GameEntityGUID.Zero;
	}

	public UnitTargetChangeInstruction(GameEntityGUID unitGUID, GameEntityGUID targetGUID)
	{
		this.UnitGUID = unitGUID;
		// This constructor leaves TargetPosition at its default value, which is still packed and
		// read back.
		this.TargetUnitGUID = targetGUID;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.TargetUnitGUID);
		writer.Write(this.TargetPosition.Row);
		writer.Write(this.TargetPosition.Column);
	}

	public override string ToString()
	{
		string text = base.ToString();
		// Shows the target GUID when IsValid holds and the position otherwise.
		if (this.TargetUnitGUID.IsValid)
		{
			text = text + " " + this.TargetUnitGUID;
		}
		else
		{
			text = text + " " + this.TargetPosition;
		}
		return text;
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		this.TargetUnitGUID = reader.ReadUInt64();
		// Row precedes Column, as in Pack.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.TargetPosition = new WorldPosition(row, column);
	}
}
