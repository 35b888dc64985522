/*
 * A faction trait in the FactionAffinity category that can reference a default affinity mapping
 * read from XML.
 */
#region

using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

#endregion

public class FactionAffinity : FactionTrait
{
    public override Cyrotor.StaticString Category
    {
        get { return (Cyrotor.StaticString) "FactionAffinity"; }
    }

    [XmlElement("DefaultAffinityMapping", typeof (XmlNamedReference))]
    public XmlNamedReference DefaultAffinityMapping { get; set; }
}
