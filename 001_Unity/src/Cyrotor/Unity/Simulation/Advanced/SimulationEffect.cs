/*
 * Applies or withdraws a set of simulation descriptors on an object according to its
 * prerequisites. Execute checks every prerequisite, then takes one of two paths. If all pass, it
 * adds each descriptor, replacing any other descriptor of the same type; otherwise it removes all
 * descriptors of each listed type. The descriptors are resolved from XML references through the
 * Descriptors property.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    public class SimulationEffect
    {
        private SimulationDescriptor[] descriptors;

        public SimulationEffect()
        {
            this.Prerequisites = null;
            this.SimulationDescriptorReferences = null;
        }

        [System.Xml.Serialization.XmlIgnore]
        public SimulationDescriptor[] Descriptors
        {
            get
            {
                // The backing field is passed by reference so the helper can store the resolved
                // array in it.
                return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
            }
        }

        [System.Xml.Serialization.XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
        [System.Xml.Serialization.XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
        public Prerequisite[] Prerequisites { get; set; }

        [System.Xml.Serialization.XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
        public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

        /// <summary>
        /// The &amp;= keeps calling Check after a failure, so every prerequisite runs; with no
        /// prerequisites the effect is applied.
        /// </summary>
        public void Execute(SimulationObject simulationObject)
        {
            bool valid = true;
            if (this.Prerequisites != null)
            {
                for (int index = 0; index < this.Prerequisites.Length; index++)
                {
                    valid &= this.Prerequisites[index].Check(simulationObject);
                }
            }

            if (valid)
            {
                this.ApplyEffects(simulationObject);
            }
            else
            {
                this.RemoveEffects(simulationObject);
            }
        }

        private void ApplyEffects(SimulationObject simulationObject)
        {
            if (this.Descriptors == null)
            {
                return;
            }

            for (int index = 0; index < this.Descriptors.Length; index++)
            {
                SimulationDescriptor descriptor = this.Descriptors[index];
                if (descriptor == null)
                {
                    continue;
                }

                // One descriptor per type is kept. One with the same type and name is left in
                // place, while a different one of that type is removed before adding, so repeated
                // Execute calls do not stack descriptors.
                SimulationDescriptor currentDescriptor = simulationObject.GetDescriptorFromType(descriptor.Type);
                if (currentDescriptor != null && currentDescriptor.Name == descriptor.Name)
                {
                    continue;
                }

                if (currentDescriptor != null)
                {
                    simulationObject.RemoveDescriptorsByType(descriptor.Type);
                }

                simulationObject.AddDescriptor(descriptor);
            }
        }

        private void RemoveEffects(SimulationObject simulationObject)
        {
            if (this.Descriptors == null)
            {
                return;
            }

            for (int index = 0; index < this.Descriptors.Length; index++)
            {
                SimulationDescriptor descriptor = this.Descriptors[index];
                if (descriptor == null)
                {
                    continue;
                }

                // Removes every descriptor of the type whatever its name, so it also drops one
                // this effect did not add.
                simulationObject.RemoveDescriptorsByType(descriptor.Type);
            }
        }
    }
}
