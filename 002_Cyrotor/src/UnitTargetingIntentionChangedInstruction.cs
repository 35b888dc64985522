using System;
using System.IO;

/// <summary>
/// Records a unit's targeting intention; a leading flag says whether an intention follows, so null
/// round-trips.
/// </summary>
public class UnitTargetingIntentionChangedInstruction : IReportInstruction, IUnitReportInstruction
{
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
		// The unit GUID is not packed, so it cannot be recovered from these bytes.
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
		this.targetingIntentionEnabled = reader.ReadBoolean();
		if (this.targetingIntentionEnabled)
		{
			this.TargetingIntention = new UnitTargetingIntention();
			this.TargetingIntention.Unpack(reader);
		}
	}
}
