/*
 * The presence flag is derived in the constructor from whether the intention is null. Pack and
 * ToString consult the flag rather than the property, and Unpack creates a new
 * UnitTargetingIntention only when the flag read back is true.
 */
using System;
using System.IO;

/// <summary>
/// Records a unit's targeting intention: the unit GUID, then a flag that says whether an intention
/// follows, so null round-trips.
/// </summary>
public class UnitTargetingIntentionChangedInstruction : IReportInstruction, IUnitReportInstruction
{
	/// <summary>
	/// Set only in the constructor or in Unpack. It decides whether the intention is written, read
	/// and printed.
	/// </summary>
	private bool targetingIntentionEnabled;

	public UnitTargetingIntention TargetingIntention { get; private set; }

	public GameEntityGUID UnitGUID { get; private set; }

	public UnitTargetingIntentionChangedInstruction(GameEntityGUID unitGUID, UnitTargetingIntention intention)
	{
		this.TargetingIntention = intention;
		this.UnitGUID = unitGUID;
		this.targetingIntentionEnabled = (intention != null);
	}

	public void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.UnitGUID);
		writer.Write(this.targetingIntentionEnabled);
		if (this.targetingIntentionEnabled)
		{
			this.TargetingIntention.Pack(writer);
		}
	}

	public override string ToString()
	{
		string text = base.ToString();
		if (this.targetingIntentionEnabled)
		{
			text += string.Format(" {0}", this.TargetingIntention.ToString());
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
		this.targetingIntentionEnabled = reader.ReadBoolean();
		// When the flag is false, TargetingIntention is not assigned and keeps whatever it held
		// before.
		if (this.targetingIntentionEnabled)
		{
			this.TargetingIntention = new UnitTargetingIntention();
			this.TargetingIntention.Unpack(reader);
		}
	}
}
