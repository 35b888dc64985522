/*
 * Definition loaded from XML that pairs a named set of path and interpreter prerequisites with
 * simulation descriptor references; CheckPrerequisites decides whether it applies to a simulation
 * object.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class DeploymentPriorityModifierDefinition : IDatatableElement
{
    public DeploymentPriorityModifierDefinition()
    {
        // Both arrays start empty rather than null, so CheckPrerequisites on a new instance
        // returns true.
        this.Prerequisites = new Prerequisite[0];
        this.SimulationDescriptorReferences = new SimulationDescriptorReference[0];
    }

    [XmlIgnore]
    public StaticString Name { get; private set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName { get { return this.Name; } set {  this.Name = value; } }

    [XmlElement(typeof(PathPrerequisite))]
    [XmlElement(typeof(InterpreterPrerequisite))]
    public Prerequisite[] Prerequisites { get; set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }
    /// <summary>
    /// Every prerequisite must pass against the context; the loop stops at the first failure, and
    /// an empty array returns true.
    /// </summary>
    public bool CheckPrerequisites(SimulationObject context)
    {
        for (int i = 0; i < this.Prerequisites.Length; i++)
        {
            if (!this.Prerequisites[i].Check(context))
            {
                return false;
            }
        }
        return true;
    }
}
