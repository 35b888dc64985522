/*
 * Describes one strategic plan as read by XmlSerializer: repeated AgentModifiers,
 * ParameterModifiers and Scorings elements fill three arrays of named groups, and one
 * CitySpecializations element fills a single group. The plan's Name comes from a Name attribute,
 * carried as a string through XmlSerializableName and kept as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class AIStrategicPlanDefinition : IDatatableElement
{
    public AIStrategicPlanDefinition()
    {
    }

    [XmlElement(ElementName = "AgentModifiers", Type = typeof(AgentModifierGroupDefinition))]
    public AgentModifierGroupDefinition[] AgentModifierGroups { get; set; }

    [XmlElement(ElementName = "ParameterModifiers", Type = typeof(ParameterModifierGroupDefinition))]
    public ParameterModifierGroupDefinition[] ParameterModifierGroups { get; set; }

    [XmlElement(ElementName = "Scorings", Type = typeof(ScoringGroupDefinition))]
    public ScoringGroupDefinition[] ScoringGroups { get; set; }

    [XmlElement]
    public CitySpecializationGroupDefinition CitySpecializations { get; set; }
    
    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        set { this.Name = value; }
    }
}
