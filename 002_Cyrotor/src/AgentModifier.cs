using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;

/// <summary>
/// Data giving the agents found along its paths another curve through which their criticity is
/// read (see Agent.LoadCurve).
/// </summary>
public class AgentModifier
{
	public AgentModifier()
	{
	}

	[XmlElement("AgentGroupPath")]
	public AgentGroupPathDefinition[] AgentGroupPathDefinition { get; set; }

	[XmlIgnore]
	public StaticString CurveReference { get; set; }

	[XmlAttribute("CurveReference")]
	public string XmlSerializableCurveReference
	{
		get
		{
			return this.CurveReference;
		}
		set
		{
			this.CurveReference = value;
		}
	}
}
