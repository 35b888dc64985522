/*
 * Fills a quest variable with a localized name. The key is stored as the variable name, and
 * setting Source builds the query that reads that name, replacing any earlier Query.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Query.Xml;

public class QuestLocalizationVariableDefinition : QuestVariableDefinition
{
    [XmlIgnore]
    protected string source;

    /// <summary>
    /// Alias of VarName, so writing either one changes both.
    /// </summary>
    [XmlAttribute]
    public string LocalizationKey
    {
        get
        {
            return VarName;
        }
        set
        {
            VarName = value;
        }
    }

    [XmlAttribute("Source")]
    public string XmlSerializableSource
    {
        get
        {
            return source;
        }
        set
        {
            Diagnostics.Assert(!string.IsNullOrEmpty(value));
            XmlQuery xmlquery = new XmlQuery();
            // Example: Source "Hero" gives the query source "Hero.$LocalizedName".
            xmlquery.XmlSerializableSource = value + ".$LocalizedName";
            Query = xmlquery;
            source = value;
        }
    }
}
