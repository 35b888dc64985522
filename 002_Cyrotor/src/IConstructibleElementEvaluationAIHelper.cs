/*
 * Declares three constructible element queries, for AI parameters, AI prerequisites and converters
 * by parameter name, on top of the inherited evaluation helper interfaces.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Simulation.Advanced;

public interface IConstructibleElementEvaluationAIHelper : IAIEvaluationHelper<ConstructibleElement, InterpreterContext>, ISimulationAIEvaluationHelper<ConstructibleElement>
{
    IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(ConstructibleElement element);

    IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(ConstructibleElement constructibleElement);

    IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName);
}
