/*
 * Pooled workers walk a modifier's path from a simulation object and apply or remove that modifier
 * on each object reached. GetPathContext hands out an unused pooled instance, or creates and pools
 * a new one, under a lock on the shared pool. Callers then call Reset with a provider and a
 * removal flag, call Traverse, and release the instance. During the walk the navigator callbacks
 * swap in a provider carrying the current path index before applying it to found objects,
 * descendants or ascendants.
 */
namespace Cyrotor.Unity.Simulation
{
    using System.Collections.Generic;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation.Advanced;

    public class SimulationPathContext
    {
        public SimulationPathContext()
        {
            // The callbacks are bound once per instance and read the provider and isRemoving
            // fields, so Reset must come before Traverse.
            this.pathNavigator = new SimulationPathNavigator(this.PathNavigator_Found, this.PathNavigator_BeforeMoveToChildren, this.PathNavigator_BeforeMoveToParent, PathNavigatorSemantic.WriteModifier);
        }

        private SimulationPathNavigator pathNavigator;

        private SimulationModifierProvider provider;

        private bool isRemoving;

        /// <summary>
        /// The shared pool only grows; released instances are handed out again instead of new ones.
        /// </summary>
        private static List<SimulationPathContext> simulationPathContexts = new List<SimulationPathContext>();

        private bool IsUsed { get; set; }

        public static SimulationPathContext GetPathContext()
        {
            SimulationPathContext simulationPathContext = null;
            lock (simulationPathContexts)
            {
                for (int i = 0; i < simulationPathContexts.Count; i++)
                {
                    if (!simulationPathContexts[i].IsUsed)
                    {
                        simulationPathContext = simulationPathContexts[i];
                        break;
                    }
                }

                if (simulationPathContext == null)
                {
                    simulationPathContext = new SimulationPathContext();
                    simulationPathContexts.Add(simulationPathContext);
                }

                simulationPathContext.IsUsed = true;
            }

            return simulationPathContext;
        }

        public static void ReleasePathContext(SimulationPathContext pathContext)
        {
            lock (simulationPathContexts)
            {
                // Clearing the provider means a released instance no longer holds the last
                // modifier it applied.
                pathContext.provider = null;
                pathContext.IsUsed = false;
            }
        }

        public void Reset(SimulationModifierProvider provider, bool isRemoving)
        {
            this.provider = provider;
            this.isRemoving = isRemoving;
        }

        public void Traverse(SimulationObject current)
        {
            // The provider's PathIndex is passed as the starting index into the modifier's path.
            this.pathNavigator.Traverse(current, this.provider.InternalModifierDescriptor.Path, this.provider.PathIndex);
        }

        public void Release()
        {
            this.IsUsed = false;
        }

        private PathNavigator<SimulationObject>.Result PathNavigator_Found(SimulationObject current, int pathIndex)
        {
            // The provider is rebuilt only when the navigator reports a different index, keeping
            // its holder and modifier descriptor. The rebuilt provider stays in the field for
            // later callbacks.
            if (this.provider.PathIndex != pathIndex)
            {
                this.provider = new SimulationModifierProvider(this.provider.InternalDescriptorHolder, this.provider.InternalModifierDescriptor, pathIndex);
            }

            current.Unsafe_ApplyModifierProvider(this.provider, this.isRemoving);
            return PathNavigator<SimulationObject>.Result.Continue;
        }

        private void PathNavigator_BeforeMoveToChildren(SimulationObject current, int pathIndex)
        {
            if (current == null)
            {
                Diagnostics.LogError("The current object is null...");
                return;
            }

            // Index 0 is logged as an error that names the descriptor, but the provider is still
            // built and applied.
            if (pathIndex == 0)
            {
                Diagnostics.LogError("the path index is 0. {0}.", this.provider.InternalDescriptorHolder.Descriptor.Name);
            }

            // Unlike the found callback, both move callbacks build a new provider with the given
            // index every time.
            this.provider = new SimulationModifierProvider(this.provider.InternalDescriptorHolder, this.provider.InternalModifierDescriptor, pathIndex);
            current.Unsafe_ApplyDescendantProvider(this.provider, this.isRemoving);
        }

        private void PathNavigator_BeforeMoveToParent(SimulationObject current, int pathIndex)
        {
            if (current == null)
            {
                Diagnostics.LogError("The current object is null...");
                return;
            }

            this.provider = new SimulationModifierProvider(this.provider.InternalDescriptorHolder, this.provider.InternalModifierDescriptor, pathIndex);
            current.Unsafe_ApplyAscendantProvider(this.provider, this.isRemoving);
        }
    }
}
