/*
 * Datatable record that lists three prerequisite kinds, personality prerequisites and named
 * personality references next to a Weight attribute.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;

public class AIRandomPersonalityDescriptor : DatatableElement
{
    #region Life cycle
    public AIRandomPersonalityDescriptor()
    {
        // Default used when the XML omits the Weight attribute.
        this.Weight = 1.0f;
    }
    #endregion

    #region Datatable serialization
    /// <summary>
    /// The XML element name selects which Prerequisite subclass each entry is read as; all three
    /// names land in this one array.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement(Type = typeof(PersonalityPrerequisite), ElementName = "PersonalityPrerequisite")]
    public PersonalityPrerequisite[] PersonalityPrerequisites { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "PersonalityReference")]
    public XmlNamedReference[] PersonalityReferences { get; set; }

    [XmlAttribute]
    public float Weight { get; set; }
    #endregion
}
