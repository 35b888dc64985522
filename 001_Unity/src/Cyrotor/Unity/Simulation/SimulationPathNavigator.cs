namespace Cyrotor.Unity.Simulation
{
    using System;
    using Cyrotor.Path;

    /// <summary>
    /// Path navigator specialised for SimulationObject. It adds no behaviour of its own.
    /// </summary>
    public class SimulationPathNavigator : PathNavigator<SimulationObject>
    {
        /// <summary>
        /// Initializes a new instance of the SimulationPathNavigator type
        /// </summary>
        /// <param name="foundFunction">The function called for each object matching the path.</param>
        public SimulationPathNavigator(Func<SimulationObject, int, PathNavigator<SimulationObject>.Result> foundFunction, PathNavigatorSemantic semantics)
            : base(foundFunction, semantics)
        {
        }

        /// <summary>
        /// Also takes callbacks for moves down to children and up to the parent.
        /// SimulationPathContext uses them to apply descendant and ascendant providers.
        /// </summary>
        public SimulationPathNavigator(Func<SimulationObject, int, PathNavigator<SimulationObject>.Result> foundFunction, Action<SimulationObject, int> beforeMoveToChildrenFunction, Action<SimulationObject, int> beforeMoveToParentFunction, PathNavigatorSemantic semantics)
            : base(foundFunction, beforeMoveToChildrenFunction, beforeMoveToParentFunction, semantics)
        {
        }
    }
}
