/*
 * Data-table entry for an attitude state: a value range whose bounds start at the float extremes,
 * so a missing bound imposes no limit, plus a main attitude category.
 */
using Cyrotor;
using System.Xml.Serialization;

public class AttitudeStateDefinition : DatatableElement
{
    public AttitudeStateDefinition()
    {
        this.MinimumValue = float.MinValue;
        this.MaximumValue = float.MaxValue;
    }

    [XmlIgnore]
    public StaticString MainAttitudeCategory { get; private set; }

    [XmlElement]
    public float MaximumValue { get; set; }

    [XmlElement]
    public float MinimumValue { get; set; }

    /// <summary>
    /// XmlSerializer sees the category only through this string, which is converted to and from
    /// StaticString.
    /// </summary>
    [XmlElement(ElementName = "MainAttitudeCategory")]
    public string XmlSerializableMainAttitudeCategory
    {
        get
        {
            return (string)this.MainAttitudeCategory;
        }
        set
        {
            this.MainAttitudeCategory = (StaticString)value;
        }
    }
}
