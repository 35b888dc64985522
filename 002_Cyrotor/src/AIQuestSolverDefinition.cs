/*
 * Describes a quest solver read from XML attributes: its name, chance of success and bounds on
 * turn duration.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIQuestSolverDefinition : IDatatableElement
{
	[XmlIgnore]
	public StaticString Name { get; set; }

	/// <summary>
	/// Serializes the XmlIgnore'd StaticString Name as the string attribute "Name", converting
	/// implicitly both ways.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return Name;
		}
		set
		{
			Name = value;
		}
	}

	[XmlAttribute]
	public float ChanceOfSuccess { get; set; }

	[XmlAttribute]
	public int MaximalTurnDuration { get; set; }

	[XmlAttribute]
	public int MinimalTurnDuration { get; set; }
}
