using Cyrotor.Unity.Simulation.Advanced;
using System;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// Ties a modifier descriptor to the descriptor holder it came from and to a path index.
    /// </summary>
    public class SimulationModifierProvider : IDisposable
    {
        public bool DisplayContent { get; set; }

        public SimulationDescriptorHolder DescriptorHolder { get { return this.InternalDescriptorHolder; } }

        public SimulationModifierDescriptor ModifierDescriptor { get { return this.InternalModifierDescriptor; } }

        internal SimulationModifierDescriptor InternalModifierDescriptor;

        internal SimulationDescriptorHolder InternalDescriptorHolder;

        public int PathIndex { get; private set; }

        public SimulationModifierProvider(SimulationDescriptorHolder descriptorHolder, SimulationModifierDescriptor modifierDescriptor, int pathIndex)
        {
            this.InternalDescriptorHolder = descriptorHolder;
            this.InternalModifierDescriptor = modifierDescriptor;
            this.PathIndex = pathIndex;
        }

        /// <summary>
        /// The holder is shared by every provider built from it and stays with the object that
        /// holds the descriptor, so disposing a provider only drops its references.
        /// </summary>
        public void Dispose()
        {
            // Both references are cleared so that a second Dispose call does nothing and the
            // getters return null afterwards.
            this.InternalDescriptorHolder = null;
            this.InternalModifierDescriptor = null;
        }
    }
}
