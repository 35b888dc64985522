/*
 * Settings for city specialization in a plan definition, read by XmlSerializer: two group-wide
 * percentage attributes and a list of named specializations. Each specialization has its own
 * percentage cap, a SortingPropertyName and a set of scorings read from CityBoost elements. Both
 * names are StaticStrings bridged through string properties.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class CitySpecializationGroupDefinition
{
    public CitySpecializationGroupDefinition()
    {
    }

    [XmlAttribute]
    public float CityMinimalDevelopmentPercent { get; set; }

    [XmlAttribute]
    public float MaximalSpecializationPercentage { get; set; }

    [XmlElement(ElementName = "CitySpecialization", Type = typeof(CitySpecialization))]
    public CitySpecialization[] CitySpecializations { get; set; }

    public class CitySpecialization
    {
        public CitySpecialization()
        {
        }

        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlIgnore]
        public StaticString SortingPropertyName { get; set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        [XmlAttribute("SortingPropertyName")]
        public string XmlSerializableSortingPropertyName
        {
            get
            {
                return this.SortingPropertyName;
            }
            set
            {
                this.SortingPropertyName = value;
            }
        }

        [XmlAttribute]
        public float MaximalSpecializationPercentage { get; set; }

        /// <summary>
        /// The XML element is named CityBoost even though the property holds AIScoring entries, so
        /// data files must use that element name.
        /// </summary>
        [XmlElement(ElementName = "CityBoost", Type = typeof(AIScoring))]
        public AIScoring[] AIScorings { get; set; }
    }
}
