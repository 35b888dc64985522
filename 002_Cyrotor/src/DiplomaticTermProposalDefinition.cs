/*
 * Definition of a proposal term, read as XML, naming the treaties a proposal may offer and a set
 * of AI parameters.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class DiplomaticTermProposalDefinition : DiplomaticTermDefinition
{
	[XmlArrayItem("AllowedTreaty")]
	[XmlArray("AllowedTreaties")]
	public XmlNamedReference[] AllowedTreaties { get; set; }

	[XmlIgnore]
	public StaticString AIParametersName { get; set; }

	[XmlAttribute("AIParametersName")]
	public string XmlSerializableAIParametersName
	{
		get
		{
			return AIParametersName;
		}
		set
		{
			AIParametersName = value;
		}
	}

	public DiplomaticTermProposalDefinition()
	{
		// Every proposal definition turns off the evaluation bonus.
		base.CanUseEvaluationBonus = false;
	}
}
