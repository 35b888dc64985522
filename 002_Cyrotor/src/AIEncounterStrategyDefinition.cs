/*
 * Describes a named encounter strategy loaded from XML: a list of AI parameter modifiers plus
 * per-archetype behaviors, each pairing an archetype with a strategy and a target. String-typed
 * proxy properties carry the names through the XML serializer, while code uses the StaticString
 * versions.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class AIEncounterStrategyDefinition : IDatatableElement
{
    /// <summary>
    /// Repeated Modifier elements are collected directly into this array, with no wrapping
    /// container element.
    /// </summary>
    [XmlElement(ElementName = "Modifier", Type=typeof(AIParameter.AIModifier))]
    public AIParameter.AIModifier[] Modifiers { get; set; }

    [XmlElement(ElementName = "ArchetypeBehavior", Type = typeof(ArchetypeBehavior))]
    public ArchetypeBehavior[] Behaviors { get; set; }

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName { get { return ((string)Name); } set { Name = (StaticString)value; } }

    /// <summary>
    /// Shows the strategy by its name wherever it is printed.
    /// </summary>
    public override string ToString()
    {
        return (string)this.Name;
    }

    public class ArchetypeBehavior
    {
        [XmlIgnore]
        public StaticString Archetype { get; set; }

        [XmlIgnore]
        public StaticString Strategy { get; set; }

        [XmlIgnore]
        public StaticString Target { get; set; }


        [XmlAttribute("Archetype")]
        public string XmlSerializableArchetype { get { return ((string)Archetype); } set { Archetype = (StaticString)value; } }

        [XmlAttribute("Strategy")]
        public string XmlSerializableStrategy { get { return ((string)Strategy); } set { Strategy = (StaticString)value; } }

        [XmlAttribute("Target")]
        public string XmlSerializableTarget { get { return ((string)Target); } set { Target = (StaticString)value; } }
    }
}
