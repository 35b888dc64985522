/*
 * Describes an AI unit pattern read by XmlSerializer; Category is kept as a StaticString and
 * exposed through a string property bound to the Category attribute, and three static fields hold
 * fixed names.
 */
using System.Xml.Serialization;
using Cyrotor;

public class AIUnitPatternDefinition : AIUnitAffinityDefinition
{
   
    [XmlIgnore]
    public StaticString Category { get; set; }

    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return (string)this.Category;
        }
        set
        {
            this.Category = value;
        }
    }

     public static StaticString UnitPatternAbilityRequirement = "AbilityRequirement";

     public static StaticString UnitPatternParameterModifier = "UnitPatternRatiosRepartition";

     public static StaticString UnitPatternUnitBodyRequirement = "UnitBodyRequirement";
}
