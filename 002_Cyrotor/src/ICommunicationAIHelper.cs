/*
 * Service contract that records, between a reference MajorEmpire and another MajorEmpire, a change
 * of attitude score or of diplomacy AgentGroup.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Runtime;

public interface ICommunicationAIHelper : IService
{
	// Methods
	void RegisterAttitudeChange(MajorEmpire referenceEmpire, MajorEmpire majorEmpire, AILayer_Attitude.Attitude attitudeScore);
	void RegisterDiplomacyAgentGroupChange(MajorEmpire referenceEmpire, MajorEmpire majorEmpire, AgentGroup diplomacyAgentGroup);
}
