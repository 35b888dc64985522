/*
 * Base for agents that feed the network from game state: they keep no influences, Value is just
 * InitialValue, and the base ComputeInitialValue does nothing, so each subclass must set
 * InitialValue itself.
 */
using Cyrotor;

public class StrategicInputAgent : IStrategicAgent
{
	protected StrategicNetwork network;
	
	private StrategicAgentDefinition agentDefinition;

	public float InitialValue { get; set; }

	public StaticString Name
	{
		get
		{
			return agentDefinition.Name;
		}
	}

	public float Value
	{
		get
		{
			return InitialValue;
		}
	}

	public virtual void ComputeInitialValue()
	{
	}

	public virtual void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
	{
		this.network = network;
		this.agentDefinition = agentDefinition;
	}

	public virtual void Load()
	{
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(this.network.Entity.Empire, this);
	}
}
