/*
 * XML-mapped period of a battle effect, typed by a StaticString such as cooldown, duration or
 * incantation.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

[XmlTypeAttribute("Period")]
[XmlRootAttribute("Period")]
public class BattlePeriod
{
	private int roundDuration;

	public BattlePeriod()
	{
	}

	public BattlePeriod(StaticString type)
	{
		this.Type = type;
	}

	public static StaticString Cooldown = "Cooldown";

	public static StaticString Duration = "Duration";

	public static StaticString Incantation = "Incantation";

	[XmlIgnore]
	public StaticString Type
	{
		get;
		set;
	}

	[XmlAttribute]
	public bool Infinite
	{
		get;
		set;
	}

	[XmlAttribute("Duration")]
	public int RoundDuration
	{
		get
		{
			// Infinite overrides the stored value and reads as int.MaxValue; the stored duration
			// itself is kept.
			if (this.Infinite)
			{
				return int.MaxValue;
			}
			return this.roundDuration;
		}
		set
		{
			this.roundDuration = value;
		}
	}

	[XmlAttribute("Type")]
	public string XmlSerializableType
	{
		get
		{
			// A null Type serializes as an empty string; setting it wraps the text in a new
			// StaticString.
			if (this.Type != null)
			{
				return this.Type.ToString();
			}
			return string.Empty;
		}
		set
		{
			this.Type = new StaticString(value);
		}
	}
}
