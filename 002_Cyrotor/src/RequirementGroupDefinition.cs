/*
 * Defines XML-loaded requirement groups: each group reads its name through a string attribute into
 * a StaticString and holds Requirement entries, each with a name and a Required, Excluded or
 * Undefined state.
 */
using System.Xml.Serialization;
using Cyrotor;

public class Requirement
{
    [XmlAttribute]
    public string Name { get; set; }

    [XmlAttribute]
    public Requirement.Requirement_State Value { get; set; }

    public enum Requirement_State
    {
        /// <summary>
        /// Zero is the enum default, so an entry without a Value attribute reads as Undefined.
        /// </summary>
        Undefined = 0,
        Required = 1,
        Excluded = 2
    }
}

public class RequirementGroupDefinition
{
    [XmlIgnore]
    public StaticString Name { get; set; }

    /// <summary>
    /// Each requirement appears as a repeated AbilityRequirement element directly under the group.
    /// </summary>
    [XmlElement(Type = typeof(Requirement), ElementName = "AbilityRequirement")]
    public Requirement[] Requirements { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializationName
    {
        get
        {
            return (string)this.Name;
        }
        set
        {
            this.Name = value;
        }
    }
}
