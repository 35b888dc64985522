/*
 * Describes an attitude score agent loaded from XML: the attitude modifier names and categories
 * whose scores it adds up. The StaticString arrays used at runtime are excluded from XML. Each is
 * mirrored by a string array property that converts element by element in both directions and
 * passes null through as null.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using System;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("AttitudeScoreAgent")]
[XmlType("AttitudeScoreAgent")]
public class AttitudeScoreAgentDefinition : AgentDefinition
{
    /// <summary>
    /// Gets or sets the names of the attitude categories : AttitudeModifierCategory
    /// </summary>
    [XmlIgnore]
    public StaticString[] AttitudeModifierCategories { get; private set; }

    /// <summary>
    /// Gets or sets the names of the attitude modifiers : AttitudeModifierName
    /// </summary>
    [XmlIgnore]
    public StaticString[] AttitudeModifierNames { get; private set; }

    /// <summary>
    /// A xml serializable manipulation of <see cref="AttitudeModifierCategories"/>
    /// </summary>
    [XmlElement("AttitudeModifierCategory")]
    public string[] XmlSerializableAttitudeModifierCategories
    {
        get
        {
            if (this.AttitudeModifierCategories == null)
            {
                return null;
            }
            // Null stays null rather than becoming an empty array, so nothing is written for an
            // unset list.
            return Array.ConvertAll<StaticString, string>(this.AttitudeModifierCategories, element => element.ToString());
        }
        private set
        {
            if (value == null)
            {
                this.AttitudeModifierCategories = null;
                return;
            }
            // Each repeated AttitudeModifierCategory element becomes one StaticString, keeping its
            // order.
            this.AttitudeModifierCategories = Array.ConvertAll<string, StaticString>(value, element => new StaticString(element));
        }

    }

    /// <summary>
    /// A xml serializable manipulation of <see cref="AttitudeModifierNames"/>
    /// </summary>
    [XmlElement("AttitudeModifierName")]
    public string[] XmlSerializableAttitudeModifierNames
    {
        get
        {
            if (this.AttitudeModifierNames == null)
            {
                return null;
            }
            return Array.ConvertAll<StaticString, string>(this.AttitudeModifierNames, element => element.ToString());
        }
        private set
        {
            if (value == null)
            {
                this.AttitudeModifierNames = null;
                return;
            }
            // Same conversion for the AttitudeModifierName elements; an empty array yields an
            // empty, non-null array.
            this.AttitudeModifierNames = Array.ConvertAll<string, StaticString>(value, element => new StaticString(element));
        }
    }

    public AttitudeScoreAgentDefinition()
    {
        // Sets the assembly-qualified type name to AttitudeScoreAgent in Assembly-CSharp, pairing
        // this definition with that agent class.
        this.AssemblyQualifiedName = "AttitudeScoreAgent, Assembly-CSharp";
    }
}
