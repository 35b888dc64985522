using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Decision maker whose parameters are computed against a simulation object (an empire, a
    /// unit...), held by its interpreter context; the context's object may be changed between
    /// evaluations.
    /// </summary>
    public class SimulationDecisionMaker<TElement> : DecisionMaker<TElement, InterpreterContext>
    {
        public SimulationDecisionMaker(ISimulationAIEvaluationHelper<TElement> evaluationHelper, SimulationObjectWrapper contextWrapper)
            : base(evaluationHelper, new InterpreterContext((contextWrapper != null) ? contextWrapper.SimulationObject : null))
        {
        }
    }
}
