using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// Data of one agent of an agent group: its name, the type of agent built from it (a type name,
    /// assembly qualified or not) and the range of its value.
    /// </summary>
    [XmlType("Agent")]
    public class AgentDefinition
    {
        public AgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(Agent).AssemblyQualifiedName;
            this.ValueMin = 0f;
            this.ValueMax = 1f;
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

        [XmlAttribute("AssemblyQualifiedName")]
        public string AssemblyQualifiedName { get; set; }

        [XmlAttribute("InitialValue")]
        public float InitialValue { get; set; }

        [XmlAttribute("ValueMin")]
        public float ValueMin { get; set; }

        [XmlAttribute("ValueMax")]
        public float ValueMax { get; set; }

        /// <summary>
        /// The curve through which the agent's criticity is read, if any.
        /// </summary>
        [XmlAttribute("CurveReference")]
        public string CurveReference { get; set; }

        /// <summary>
        /// The agent type named by the definition. A name whose assembly can't be found (data
        /// written for another build of the game) is looked for by its type name in the loaded
        /// assemblies.
        /// </summary>
        public Type GetAgentType()
        {
            if (string.IsNullOrEmpty(this.AssemblyQualifiedName))
            {
                return null;
            }

            Type type = Type.GetType(this.AssemblyQualifiedName, false);
            if (type != null)
            {
                return type;
            }

            string typeName = this.AssemblyQualifiedName.Split(',')[0].Trim();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}
