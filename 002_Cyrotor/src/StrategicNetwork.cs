/*
 * Builds and runs one AI entity's network of strategic agents from its definition. Initialize
 * creates each agent by reflection and sorts it into InputAgents or Agents; Load then lets every
 * agent resolve its references; Compute evaluates in three passes. Name lookups search input
 * agents first, so an input agent hides a strategic agent of the same name, and the first match in
 * list order wins.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class StrategicNetwork : IDatatableElement
{
	private StrategicNetworkDefinition networkDefinition;

	public List<StrategicAgent> Agents { get; set; }

	public AIEntity Entity { get; set; }

	public List<StrategicInputAgent> InputAgents { get; set; }

	public StaticString Name
	{
		get
		{
			return networkDefinition.Name;
		}
	}

	public void Compute()
	{
		// Input agents run first because strategic agents fold their InitialValue in through
		// influences.
		for (int i = 0; i < this.InputAgents.Count; i++)
		{
			this.InputAgents[i].ComputeInitialValue();
		}
		for (int i = 0; i < this.Agents.Count; i++)
		{
			this.Agents[i].ComputeInitialValue();
		}
		// All initial values are finished before any influence pass, since
		// ComputeValueWithInfluences reads other agents' InitialValue.
		for (int i = 0; i < this.Agents.Count; i++)
		{
			this.Agents[i].ComputeValueWithInfluences();
		}
	}

	/// <summary>
	/// Returns the named agent's Value, or 0 when no agent has that name, which looks the same as
	/// an agent scoring 0.
	/// </summary>
	public float GetAgentValue(StaticString agentName)
	{
		IStrategicAgent strategicAgent = null;
		for (int i = 0; i < this.InputAgents.Count; i++)
		{
			if (this.InputAgents[i].Name == agentName)
			{
				strategicAgent = this.InputAgents[i];
				return strategicAgent.Value;
			}
		}
		for (int i = 0; i < this.Agents.Count; i++)
		{
			if (this.Agents[i].Name == agentName)
			{
				strategicAgent = this.Agents[i];
				return strategicAgent.Value;
			}
		}
		return 0f;
	}

	public void Initialize(AIEntity entity, StrategicNetworkDefinition networkDefinition)
	{
		this.networkDefinition = networkDefinition;
		this.Entity = entity;
		this.InputAgents = new List<StrategicInputAgent>();
		this.Agents = new List<StrategicAgent>();
		for (int i = 0; i < this.networkDefinition.AgentDefinitions.Count; i++)
		{
			StrategicAgentDefinition strategicAgentDefinition = this.networkDefinition.AgentDefinitions[i];
			IStrategicAgent strategicAgent = null;
			try
			{
				// Type.GetType returns null for a name it cannot resolve; the agent is then logged
				// and left out.
				Type type = Type.GetType(strategicAgentDefinition.AssemblyQualifiedName);
				if (type == null)
				{
					Diagnostics.LogError("Can't instantiate type {0}.", new object[]
					{
						strategicAgentDefinition.AssemblyQualifiedName
					});
				}
				else
				{
					// Passing true allows a non-public parameterless constructor; a type that is
					// not an IStrategicAgent gives null and is dropped.
					strategicAgent = (Activator.CreateInstance(type, true) as IStrategicAgent);
					if (strategicAgent == null)
					{
						Diagnostics.LogError("Can't instantiate type {0}.", new object[]
						{
							strategicAgentDefinition.AssemblyQualifiedName
						});
					}
					else
					{
						strategicAgent.Initialize(this, strategicAgentDefinition);
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostics.LogError("Instantiate type {0} (for agent {3}) throw exception {1}.\n{2}", new object[]
				{
					strategicAgentDefinition.AssemblyQualifiedName,
					ex.Message,
					ex.StackTrace,
					strategicAgentDefinition.Name
				});
				// An exception from the constructor or from Initialize is logged with the agent's
				// name and rethrown, stopping setup of the remaining agents.
				throw;
			}
			// A failed agent stays null and joins neither list; an IStrategicAgent of neither
			// class is initialized but also discarded.
			if (strategicAgent is StrategicInputAgent)
			{
				this.InputAgents.Add(strategicAgent as StrategicInputAgent);
			}
			else if (strategicAgent is StrategicAgent)
			{
				this.Agents.Add(strategicAgent as StrategicAgent);
			}
		}
	}

	public void Load()
	{
		for (int i = 0; i < this.InputAgents.Count; i++)
		{
			this.InputAgents[i].Load();
		}
		for (int i = 0; i < this.Agents.Count; i++)
		{
			this.Agents[i].Load();
		}
	}

	/// <summary>
	/// Uses the same search order as GetAgentValue; StrategicAgent.Load calls it to resolve
	/// influence names.
	/// </summary>
	public bool TryGetAgent(StaticString agentName, out IStrategicAgent strategicAgent)
	{
		strategicAgent = null;
		for (int i = 0; i < this.InputAgents.Count; i++)
		{
			if (this.InputAgents[i].Name == agentName)
			{
				strategicAgent = this.InputAgents[i];
				return true;
			}
		}
		for (int i = 0; i < this.Agents.Count; i++)
		{
			if (this.Agents[i].Name == agentName)
			{
				strategicAgent = this.Agents[i];
				return true;
			}
		}
		return false;
	}
}
