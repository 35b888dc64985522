/*
 * Names agents from XML data: setting the Path attribute parses it into an AgentGroupPath, whose
 * text is written back, and AgentReference is the agent name to look up in the groups that path
 * reaches.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Data naming agents: the path of their groups and their name in them.
    /// </summary>
    public class AgentGroupPathDefinition
    {
        private AgentGroupPath path;

        public AgentGroupPathDefinition()
        {
        }

        [XmlIgnore]
        public AgentGroupPath Path
        {
            get
            {
                return this.path;
            }
        }

        [XmlAttribute("Path")]
        public string XmlSerializablePath
        {
            get
            {
                return (this.path != null) ? this.path.Path : null;
            }

            set
            {
                // An empty or missing attribute leaves no path, since the AgentGroupPath
                // constructor throws on an empty string.
                this.path = string.IsNullOrEmpty(value) ? null : new AgentGroupPath(value);
            }
        }

        [XmlIgnore]
        public StaticString AgentReference { get; set; }

        [XmlAttribute("AgentReference")]
        public string XmlSerializableAgentReference
        {
            get
            {
                return this.AgentReference;
            }

            set
            {
                this.AgentReference = value;
            }
        }
    }
}
