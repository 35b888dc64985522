/*
 * Defines a technology era as an XML-loaded constructible element, fixing its category to
 * TechnologyEra in the constructor and reading its era number from an attribute.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

[XmlType("TechnologyEraDefinition")]
public class TechnologyEraDefinition : DepartmentOfScience.ConstructibleElement
{
    public static readonly StaticString ReadOnlyCategory = new StaticString("TechnologyEra");

    public TechnologyEraDefinition()
    {
        this.Category = TechnologyEraDefinition.ReadOnlyCategory;
    }

    [XmlAttribute("TechnologyEraNumber")]
    public int TechnologyEraNumber
    {
        get;
        set;
    }
}
