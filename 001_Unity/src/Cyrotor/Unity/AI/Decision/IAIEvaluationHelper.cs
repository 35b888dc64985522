using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Gives the AI parameters, prerequisites and converters through which elements are evaluated.
    /// </summary>
    public interface IAIEvaluationHelper<TElement, TContext>
    {
        IEnumerable<IAIParameter<TContext>> GetAIParameters(TElement element);

        IEnumerable<IAIPrerequisite<TContext>> GetAIPrerequisites(TElement element);

        IEnumerable<IAIParameterConverter<TContext>> GetAIParameterConverters(StaticString aiParameterName);
    }
}
