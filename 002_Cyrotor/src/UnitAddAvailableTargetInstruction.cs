/*
 * Records that a unit gained an available target. Pack writes the unit GUID and hands the target's
 * own fields to UnitAvailableTarget.Pack. Unpack creates a fresh UnitAvailableTarget and fills it
 * in the same order.
 */
using System;
using System.IO;

public class UnitAddAvailableTargetInstruction : IReportInstruction, IUnitReportInstruction
{
	public GameEntityGUID UnitGUID { get; private set; }

	public UnitAvailableTarget AvailableTarget { get; private set; }

	public UnitAddAvailableTargetInstruction(GameEntityGUID unitGUID, UnitAvailableTarget target)
	{
		this.UnitGUID = unitGUID;
		this.AvailableTarget = target;
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		this.AvailableTarget.Pack(writer);
	}

	public override string ToString()
	{
		// Appends the target GUID, then its accessibility type in parentheses, to the type name
		// from object.ToString.
		string text = base.ToString();
		text = string.Concat(new object[]
		{
			text,
			" ",
			this.AvailableTarget.TargetGUID,
			"(",
			this.AvailableTarget.AccessibilityType.ToString(),
			")"
		});
		return text;
	}

	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.UnitGUID = reader.ReadUInt64();
		this.AvailableTarget = new UnitAvailableTarget();
		this.AvailableTarget.Unpack(reader);
	}
}
