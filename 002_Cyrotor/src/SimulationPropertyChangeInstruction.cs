/*
 * Serializes one named float change for a unit as a report instruction. Pack and Unpack must keep
 * the same field order: unit GUID, silent flag, property name as a string, then the float value.
 */
using System;
using System.IO;
using Cyrotor;

public class SimulationPropertyChangeInstruction : IReportInstruction, IReportSimulationInstruction, IUnitReportInstruction
{
	public static int NextInstructionID;

	public StaticString PropertyName { get; set; }
	public GameEntityGUID UnitGUID { get; private set; }
	public bool SilentInstruction { get; set; }
	public float Value { get; set; }

	public SimulationPropertyChangeInstruction(GameEntityGUID unit, bool silent)
	{
		this.UnitGUID = unit;
		this.SilentInstruction = silent;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		// PropertyName is written through ToString, so a null name is rejected before any bytes
		// reach the writer.
		if (this.PropertyName == null)
		{
			throw new Exception("PropertyName must be a non null property.");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.SilentInstruction);
		writer.Write(this.PropertyName.ToString());
		writer.Write(this.Value);
	}

	public override string ToString()
	{
		return string.Format("{0} on unit {3}: PropertyName={1} Value={2} Silent={4}", new object[]
		{
			base.GetType(),
			this.PropertyName,
			this.Value,
			this.UnitGUID,
			this.SilentInstruction
		});
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		this.SilentInstruction = reader.ReadBoolean();
		// The string read back is assigned straight to the StaticString property, which relies on
		// a conversion from string.
		this.PropertyName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}
}
