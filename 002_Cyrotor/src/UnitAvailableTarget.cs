/*
 * Describes one target a unit can reach, either directly or after moving. Pack writes it as a
 * nine-byte record: an eight-byte GUID followed by a one-byte accessibility value.
 */
using System;
using System.IO;


public class UnitAvailableTarget
{
	public UnitAvailableTarget()
	{
		this.TargetGUID = GameEntityGUID.Zero;
		this.AccessibilityType = UnitAvailableTarget.TargetAccessibilityType.Direct;
	}

	public UnitAvailableTarget(GameEntityGUID targetGUID, UnitAvailableTarget.TargetAccessibilityType accessibilityType)
	{
		this.TargetGUID = targetGUID;
		this.AccessibilityType = accessibilityType;
	}

	
	public UnitAvailableTarget.TargetAccessibilityType AccessibilityType { get; set; }

	
	public GameEntityGUID TargetGUID { get; private set; }

	
	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write((ulong)this.TargetGUID);
		writer.Write((byte)this.AccessibilityType);
	}

	
	/// <summary>
	/// Reads the fields in the same order Pack writes them. Pack and Unpack must change together or
	/// later records in the stream will be misread.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
		this.AccessibilityType = (UnitAvailableTarget.TargetAccessibilityType)reader.ReadByte();
	}

	public enum TargetAccessibilityType
	{
		Direct,
		AfterMoving
	}
}
