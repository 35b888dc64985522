/*
 * Holds one localization pair, a name and its text, as StaticString values. XmlSerializer reads
 * and writes them through string properties: the name as the Name attribute and the text as the
 * content of a LocalizationPair element.
 */
namespace Cyrotor.Unity.Localization
{
    using Cyrotor.Unity.Framework;
    using Framework;
    using System.Xml.Serialization;

    [XmlRoot("LocalizationPair"), XmlType("LocalizationPair")]
    public class LocalizationDatatableElement : IDatatableElement
    {
        public LocalizationDatatableElement()
        {
        }

        public LocalizationDatatableElement(StaticString name, StaticString value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Kept out of XML; the string properties below read and write it.
        /// </summary>
        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlIgnore]
        public StaticString Value { get; set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get
            {
                // A null name is written as an empty attribute.
                if (Name != null)
                {
                    return Name.ToString();
                }

                return string.Empty;
            }
            set
            {
                // Each value read from XML becomes a new StaticString.
                Name = new StaticString(value);
            }
        }

        [XmlText]
        public string XmlSerializableValue
        {
            get
            {
                // A null value is written as empty element text.
                if (Value != null)
                {
                    return Value.ToString();
                }

                return string.Empty;
            }
            set
            {
                Value = new StaticString(value);
            }
        }
    }
}
