using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Data of an agent group: the agents each group built from it holds.
    /// </summary>
    [XmlType("AgentGroup")]
    [XmlInclude(typeof(AmasDefinition))]
    public class AgentGroupDefinition : IDatatableElement
    {
        private readonly Dictionary<StaticString, Type> agentTypes = new Dictionary<StaticString, Type>();

        public AgentGroupDefinition()
        {
        }

        [XmlIgnore]
        public StaticString Name { get; set; }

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

        [XmlElement("Agent")]
        public AgentDefinition[] AgentDefinitions { get; set; }

        /// <summary>
        /// Builds the agent of a definition of the group; null (and logged) when its type can't be
        /// found or is not an agent. Types are looked up once per definition until the group
        /// definition is released.
        /// </summary>
        public Agent CreateAgent(AgentDefinition agentDefinition)
        {
            if (agentDefinition == null)
            {
                throw new ArgumentNullException("agentDefinition");
            }

            Type type;
            if (!this.agentTypes.TryGetValue(agentDefinition.Name ?? StaticString.Empty, out type))
            {
                type = agentDefinition.GetAgentType();
                this.agentTypes[agentDefinition.Name ?? StaticString.Empty] = type;
            }

            if (type == null || !typeof(Agent).IsAssignableFrom(type))
            {
                Diagnostics.LogError("Can't create the agent {0} of the group {1}: '{2}' is not an agent type.", agentDefinition.Name, this.Name, agentDefinition.AssemblyQualifiedName);
                return null;
            }

            return (Agent)Activator.CreateInstance(type);
        }

        public void Release()
        {
            this.agentTypes.Clear();
        }
    }
}
