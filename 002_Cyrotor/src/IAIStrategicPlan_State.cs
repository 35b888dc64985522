/*
 * Contract for a serializable AI strategic plan state: it records its begin turn, exposes its plan
 * definition, and reports through an out name when the state should change.
 */
using Cyrotor;
using Cyrotor.Xml.Serialization;

public interface IAIStrategicPlan_State : IXmlSerializable
{
	StaticString Name { get; }

	int BeginTurn { get; }

	AIStrategicPlanDefinition GetCurrentAIStrategicPlanDefinition();

	void Initialize(AIEntity_Empire empireEntity);

	bool NeedToChangeTheCurrentState(out StaticString nextStateName);

	void Begin();

	void End();

	void Update();

	void Release();
}
