/*
 * AI evaluation helper over ConstructibleElement with an InterpreterContext, which also computes a
 * float resource availability per unit for an empire.
 */
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

public interface IUnitDesignAIHelper : IAIEvaluationHelper<ConstructibleElement, InterpreterContext>, IService, ISimulationAIEvaluationHelper<ConstructibleElement>
{
    float ComputeResourceAvailabilityByUnit(Empire empire, ResourceDefinition resourceDefinition);
}
