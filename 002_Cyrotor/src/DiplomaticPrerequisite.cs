/*
 * Base for all diplomatic prerequisites. It holds the Inverted flag and a list of flag strings,
 * and each subclass supplies its own Check.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;

public abstract class DiplomaticPrerequisite
{
	[XmlIgnore]
	public string[] Flags
	{
		get;
		set;
	}

	[XmlAttribute]
	public bool Inverted
	{
		get;
		set;
	}

	/// <summary>
	/// Flags round-trip through one XML attribute. The getter joins them with the first separator
	/// and the setter splits on any separator. Null or empty flags give an empty string, and an
	/// empty attribute gives an empty array.
	/// </summary>
	[XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			if (this.Flags == null || this.Flags.Length == 0)
			{
				return string.Empty;
			}
			if (this.Flags.Length == 1)
			{
				return this.Flags[0];
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < this.Flags.Length; i++)
			{
				stringBuilder.Append(this.Flags[i]);
				if (i < this.Flags.Length - 1)
				{
					stringBuilder.Append(Cyrotor.String.Separators[0]);
				}
			}
			return stringBuilder.ToString();
		}
		set
		{
			this.Flags = (!string.IsNullOrEmpty(value) ? value.Split(Cyrotor.String.Separators) : new string[0]);
		}
	}

	public DiplomaticPrerequisite()
	{
		this.Inverted = false;
	}

	public abstract bool Check(IDiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives);
}
