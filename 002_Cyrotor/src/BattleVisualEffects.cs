using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable containing definitions for battle visual effects.
/// </summary>
public class BattleVisualEffects : IDatatableElement
{
	protected BattleVisualEffects()
	{
	}

	/// <summary>
	/// Gets the name of the <see cref="BattleVisualEffect"/>.
	/// </summary>
	[XmlIgnore]
	public StaticString Name { get; set; }

	/// <summary>
	/// Gets the data describing the <see cref="BattleVisualEffect"/>.
	/// </summary>
	[XmlElement("BattleVisualEffect")]
	public BattleVisualEffect[] BattleVisualEffect { get; set; }

	/// <summary>
	/// Gets the string describing the <see cref="Alteration"/> on which this entry applies.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name != null? this.Name.ToString() : string.Empty;
		}

		set
		{
			// The name from XML is wrapped as a StaticString.
			this.Name = new StaticString(value);
		}
	}
}
