using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Data of the root group of an AMAS, with the number of cycles a run does by default.
    /// </summary>
    [XmlType("Amas")]
    public class AmasDefinition : AgentGroupDefinition
    {
        public AmasDefinition()
        {
            this.NumberOfCycles = 10;
        }

        [XmlAttribute("NumberOfCycles")]
        public int NumberOfCycles { get; set; }
    }
}
