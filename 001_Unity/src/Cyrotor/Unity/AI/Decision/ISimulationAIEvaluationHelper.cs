using Cyrotor.Unity.Simulation.Advanced;

namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Evaluation helper whose parameters are computed against a simulation object, through an
    /// <see cref="InterpreterContext"/>; what a <see cref="SimulationDecisionMaker{TElement}"/> needs.
    /// </summary>
    public interface ISimulationAIEvaluationHelper<TElement> : IAIEvaluationHelper<TElement, InterpreterContext>
    {
    }
}
