/*
 * Named agent with initial and current float values, initialized from a StrategicNetwork and a
 * definition.
 */
using Cyrotor;

public interface IStrategicAgent
{
  float InitialValue { get; }

  StaticString Name { get; }

  float Value { get; }

  void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition);

  void Load();
}
