/*
 * Two small records pair a simulation object with bookkeeping: the public one keeps a reference
 * count for that object, and the internal one keeps the names of its properties to refresh,
 * starting that list with the single property passed to its constructor.
 */
namespace Cyrotor.Unity.Simulation
{
    using Cyrotor.Collections;
    using Cyrotor.Unity.Game;
    using Cyrotor.Xml;
    using Cyrotor.Xml.Serialization;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation.Advanced;

    public struct SimulationObjectDependency
    {
        public SimulationObject Dependency;

        public int ReferenceCount;

        public SimulationObjectDependency(SimulationObject dependancy, int referenceCount)
        {
            this.Dependency = dependancy;
            this.ReferenceCount = referenceCount;
        }
    }

    internal struct SimulationObjectDependencyAdvanced
    {
        #region Fields

        /// <summary>
        /// The simulation object this dependency refers to.
        /// </summary>
        internal SimulationObject Dependency;
        /// <summary>
        /// Names of properties of Dependency to refresh. Only the constructor creates the list, so
        /// a default-initialized struct leaves it null.
        /// </summary>
        internal FastList_StaticString PropertiesToRefresh;

        #endregion

        #region Constructors/Destructors

        internal SimulationObjectDependencyAdvanced(SimulationObject dependancy, StaticString propertyToRefresh)
        {
            this.Dependency = dependancy;
            this.PropertiesToRefresh = new FastList_StaticString();
            this.PropertiesToRefresh.Add(propertyToRefresh);
        }

        #endregion
    }
}
