/*
 * Gives a relation-state term its target state, kept as a StaticString and read from or written to
 * XML as a plain string through the paired property.
 */
using System.Xml.Serialization;

public class DiplomaticTermDiplomaticRelationStateDefinition : DiplomaticTermDefinition
{
	[XmlIgnore]
	public Cyrotor.StaticString DiplomaticRelationStateReference { get; protected set; }

	[XmlElement("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get
		{
			return (string)DiplomaticRelationStateReference;
		}
		set
		{
			DiplomaticRelationStateReference = value;
		}
	}
}
