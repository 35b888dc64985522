/*
 * Holds an achievement's name as a StaticString and exposes it to XML serialization as a plain
 * string Name attribute, converting on each get and set.
 */
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
    public class AchievementDefinition : IDatatableElement
    {
        [XmlIgnore]
        public StaticString Name { get; private set; }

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
    }
}
