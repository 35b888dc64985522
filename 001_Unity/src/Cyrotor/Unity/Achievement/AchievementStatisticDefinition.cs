/*
 * Describes an achievement statistic for XML loading: a Name attribute bridged to a StaticString,
 * and a StatisticType attribute that picks the storage field of each AchievementStatistic built
 * from it.
 */
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
    public class AchievementStatisticDefinition : IDatatableElement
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

        [XmlAttribute("StatisticType")]
        public AchievementStatistic.StatisticType StatisticType { get; set; }
    }
}
