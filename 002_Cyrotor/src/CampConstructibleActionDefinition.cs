/*
 * Definition of a constructible camp action, with a fixed category and a named reference to the
 * action it performs.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class CampConstructibleActionDefinition : ConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CampConstructibleAction";


	public CampConstructibleActionDefinition()
	{
		this.Category = ReadOnlyCategory;
	}

	[XmlElement("Action")]
	public XmlNamedReference Action { get; set; }
}
