/*
 * Term definition that names a diplomatic relation state by reference. The XML element is stored
 * as a StaticString through the string property beside it.
 */
using Cyrotor;
using System.Xml.Serialization;

public class DiplomaticRelationStateTermDefinition : DiplomaticTermDefinition
{
	[XmlIgnore]
	public StaticString DiplomaticRelationStateReference
	{
		get;
		set;
	}

	[XmlElementAttribute("DiplomaticRelationStateReference")]
	public string XmlSerializableDiplomaticRelationStateReference
	{
		get
		{
			return (string)this.DiplomaticRelationStateReference;
		}
		set
		{
			this.DiplomaticRelationStateReference = (StaticString)value;
		}
	}

	public DiplomaticRelationStateTermDefinition()
	{
	}
}
