using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// Definition of an agent whose value is a simulation property of its context object. The
    /// minimum and maximum properties, when named, bound the property for a normalized agent.
    /// </summary>
    [XmlType("SimulationAgent")]
    public class SimulationAgentDefinition : AgentDefinition
    {
        public SimulationAgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationAgent).AssemblyQualifiedName;
        }

        [XmlAttribute("PropertyName")]
        public string PropertyName { get; set; }

        [XmlAttribute("MinimumPropertyName")]
        public string MinimumPropertyName { get; set; }

        [XmlAttribute("MaximumPropertyName")]
        public string MaximumPropertyName { get; set; }
    }
}
