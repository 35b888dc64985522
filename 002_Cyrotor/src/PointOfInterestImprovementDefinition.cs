/*
 * Defines a constructible point-of-interest improvement whose category and default class are set
 * by the constructor from the static fields, and whose template name goes to and from XML as a
 * plain string.
 */
using System.Xml.Serialization;
using Cyrotor;

[PointOfInterestImprovementWorldPlacementCursor]
public class PointOfInterestImprovementDefinition : DepartmentOfIndustry.ConstructibleElement
{
    public PointOfInterestImprovementDefinition()
    {
        this.Category = ReadOnlyCategory;
        this.DefaultClass = ReadOnlyDefaultClass;
    }

    public static readonly string ReadOnlyCategory = "PointOfInterestImprovement";

    public static readonly string ReadOnlyDefaultClass = "ClassPointOfInterest";

    [XmlIgnore]
    public StaticString PointOfInterestTemplateName { get; set; }

    /// <summary>
    /// The StaticString property is marked XmlIgnore, so this string property is what reads and
    /// writes the XML element, converting in each direction.
    /// </summary>
    [XmlElement("PointOfInterestTemplateName")]
    public string XmlSerializablePointOfInterestTemplateName
    {
        get
        {
            return this.PointOfInterestTemplateName;
        }
        set
        {
            this.PointOfInterestTemplateName = value;
        }
    }
}
