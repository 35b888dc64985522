/*
 * Describes an empire plan read from XML. The "Class" attribute is stored as a StaticString and
 * the "Level" attribute as a level number. Plans it unlocks are listed as named references, which
 * are turned into definition instances when read.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;
using static DepartmentOfPlanificationAndDevelopment;

public class EmpirePlanDefinition : ConstructibleElement
{
    public EmpirePlanDefinition()
    {
        DefaultClass = "EmpirePlanClass";
        Category = "EmpirePlan";
    }


    [XmlIgnore]
    public Cyrotor.StaticString EmpirePlanClass { get; protected set; }

    [XmlElement(ElementName = "EmpirePlanDefinitionReference", Type = typeof(XmlNamedReference))]
    public XmlNamedReference[] EmpirePlanDefinitionReferences { get; set; }

    private EmpirePlanDefinition[] empirePlanDefinitionUnlocks;

    [XmlIgnore]
    public EmpirePlanDefinition[] EmpirePlanDefinitionUnlocks
    {
        get
        {
            // Turns the XML name references into EmpirePlanDefinition instances, passing the
            // private backing field by ref to the helper.
            return XmlNamedReference.GetInstancesFromXmlReferences<EmpirePlanDefinition, ConstructibleElement>(
                this.EmpirePlanDefinitionReferences, ref this.empirePlanDefinitionUnlocks);
        }
    }

    [XmlAttribute("Level")]
    public int EmpirePlanLevel { get; set; }

    #region Xml serialization 
    
    /// <summary>
    /// XmlSerializer handles this plain string and converts it to and from the StaticString
    /// EmpirePlanClass.
    /// </summary>
    [XmlAttribute("Class")]
    public string XmlSerializableClass
    {
        get
        {
            return this.EmpirePlanClass;
        }
        set
        {
            this.EmpirePlanClass = value;
        }
    }
    #endregion

}
