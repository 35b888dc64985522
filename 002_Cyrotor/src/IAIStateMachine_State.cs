/*
 * Contract for a serializable AI state-machine state: named, initialized with an AI entity, with
 * Begin, Update, End and Release hooks and a check that names the next state.
 */
using Cyrotor;
using Cyrotor.Xml.Serialization;

public interface IAIStateMachine_State<TStateDefinition> : IXmlSerializable
{
	StaticString Name { get; }

	TStateDefinition GetStateDefinition();

	void Initialize(AIEntity empireEntity);

	bool NeedToChangeTheCurrentState(out StaticString nextStateName);

	void Begin();

	void End();

	void Update();

	void Release();
}
