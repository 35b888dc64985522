/*
 * Holds one strategic agent scored in two passes: ComputeInitialValue starts at 0.5 and folds each
 * input agent's influence in through AILayer.Boost, then ComputeValueWithInfluences restarts from
 * that InitialValue and folds in influences from other strategic agents. Influences are resolved
 * by name in Load, so Initialize and then Load must precede both passes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

public class StrategicAgent : IStrategicAgent
{
	protected StrategicNetwork network;

	public StrategicAgentDefinition AgentDefinition { get; set; }

	public List<StrategicInfluence> Influences { get; set; }

	public float InitialValue { get; set; }

	public StaticString Name
	{
		get
		{
			return AgentDefinition.Name;
		}
	}

	public float Value { get; set; }

	public virtual void ComputeInitialValue()
	{
		InitialValue = 0.5f;
		for (int i = 0; i < Influences.Count; i++)
		{
			if (Influences[i].Agent is StrategicInputAgent)
			{
				InitialValue = AILayer.Boost(InitialValue, Influences[i].GetInfluence());
			}
		}
	}

	public virtual void ComputeValueWithInfluences()
	{
		Value = InitialValue;
		for (int i = 0; i < Influences.Count; i++)
		{
			if (Influences[i].Agent is StrategicAgent)
			{
				// GetInfluence reads the source agent's InitialValue, not its Value, so this pass
				// gives the same result whatever order the agents run in.
				Value = AILayer.Boost(Value, Influences[i].GetInfluence());
			}
		}
	}

	public virtual void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		this.network = network;
		AgentDefinition = agentDefinition;
		Influences = new List<StrategicInfluence>();
	}

	public virtual void Load()
	{
		for (int i = 0; i < AgentDefinition.Influences.Count; i++)
		{
			IStrategicAgent agent;
			if (network.TryGetAgent(AgentDefinition.Influences[i].AgentName, out agent))
			{
				Influences.Add(new StrategicInfluence
				{
					Agent = agent,
					InfluenceDefintion = AgentDefinition.Influences[i]
				});
			}
		}
	}
}
