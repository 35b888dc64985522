using Cyrotor.Unity.AI.Evaluation.Diagnostics;

namespace Cyrotor.Unity.AI.Decision.Diagnostics
{
    /// <summary>
    /// The scores recorded during one evaluation of a decision maker, kept for the debugger.
    /// </summary>
    public class DecisionMakerEvaluationData<TElement, TContext> : EvaluationData<TElement, TContext> where TContext : IDecisionMakerContext
    {
    }
}
