/*
 * Base for battle effects loaded from XML. Subclasses implement ApplyEffect and may override the
 * empty RemoveEffect, and both receive a BattleEffectContext and an IInstructionContainer. The XML
 * attributes set stacking, conflict priority, cancelability, the application method, and how and
 * when the realization is applied. Duration is kept in a BattlePeriod that the Duration setter
 * creates on first use, and the name is kept as a StaticString behind a string property for
 * serialization.
 */
using System.Xml.Serialization;

public abstract class BattleEffect : Cyrotor.Unity.Framework.IDatatableElement
{
	public enum State
	{
		Disable,
		Enable,
		InProgress,
		Finished
	}

	public enum BattleEffectApplicationMethod
	{
		Additive,
		Override
	}

	public enum BattleEffectRealizationApplicationMethod
	{
		Instant,
		OnHit,
		OnVisualEffectEnd
	}

	/// <summary>
	/// Assigning Duration here runs its setter, so every instance leaves this constructor with a
	/// DurationPeriod whose RoundDuration is 1.
	/// </summary>
	protected BattleEffect()
	{
		this.Duration = 1;
		this.IsCumulable = false;
		this.IsPermanentEffect = true;
		this.ApplicationMethod = BattleEffect.BattleEffectApplicationMethod.Additive;
		this.ConflictPriority = 0;
		this.RealizationApplicationMethod = BattleEffect.BattleEffectRealizationApplicationMethod.Instant;
		this.RealizationApplicationIgnoreTarget = false;
		this.CanBeCanceled = true;
		this.RealizationStartingDuration = -1f;
		this.RealizationEndingDuration = -1f;
	}

	public abstract void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer);

	[XmlAttribute("IsPermanentEffect")]
	public bool IsPermanentEffect { get; set; }

	[XmlAttribute("IsCumulable")]
	public bool IsCumulable { get; set; }

	[XmlAttribute("ConflictPriority")]
	public int ConflictPriority { get; set; }

	[XmlAttribute("CanBeCanceled")]
	public bool CanBeCanceled { get; set; }

	[XmlAttribute("ApplicationMethod")]
	public BattleEffect.BattleEffectApplicationMethod ApplicationMethod { get; set; }

	[XmlAttribute("RealizationApplicationMethod")]
	public BattleEffect.BattleEffectRealizationApplicationMethod RealizationApplicationMethod { get; set; }

	[XmlAttribute("RealizationApplicationData")]
	public string RealizationApplicationData { get; set; }

	[XmlAttribute("RealizationApplicationIgnoreTarget")]
	public bool RealizationApplicationIgnoreTarget { get; set; }

	[XmlAttribute("RealizationStartingDuration")]
	public float RealizationStartingDuration { get; set; }

	[XmlAttribute("RealizationEndingDuration")]
	public float RealizationEndingDuration { get; set; }

	[XmlAttribute("Duration")]
	public int Duration
	{
		get
		{
			int result;
			// The constructor's Duration assignment always creates the period, so on a constructed
			// effect this returns RoundDuration.
			if (this.DurationPeriod == null)
			{
				result = 0;
			}
			else
			{
				result = this.DurationPeriod.RoundDuration;
			}
			return result;
		}
		set
		{
			// The period is created only once, so the constructor default and a later XML value
			// both land in the same object.
			if (this.DurationPeriod == null)
			{
				this.DurationPeriod = new BattlePeriod(BattlePeriod.Duration);
			}
			this.DurationPeriod.RoundDuration = value;
		}
	}

	[XmlIgnore]
	public BattlePeriod DurationPeriod { get; private set; }

	[XmlIgnore]
	public Cyrotor.StaticString Name { get; set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			string result;
			// A missing name serializes as an empty string instead of null.
			if (this.Name != null)
			{
				result = this.Name.ToString();
			}
			else
			{
				result = string.Empty;
			}
			return result;
		}
		set
		{
			// Every write, including an empty string, creates a new StaticString that replaces the
			// previous Name object.
			this.Name = new Cyrotor.StaticString(value);
		}
	}

	/// <summary>
	/// The default does nothing, so any subclass that needs work on removal must override it.
	/// </summary>
	public virtual void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
	{
	}
}
