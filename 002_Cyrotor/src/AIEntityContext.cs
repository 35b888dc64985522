/*
 * Routes one empire's modifier and boost requests to named context groups, mapping a null or empty
 * group name to DefaultGroupName in every method except RegisterModifiers. Groups are created by
 * RegisterModifiers, which writes base values, and by the group-scoped RegisterBoosts overloads;
 * the other lookups log an error or return a neutral value when the group is missing. Readers get
 * either a share of the group's positive total or the raw value, and TurnUpdate advances boost
 * timeouts in every group.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Evaluation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.Evaluation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.AI;

public class AIEntityContext
{
	public AIEntityContext(Empire empire)
	{
		this.empire = empire;
	}

	public string RegistryPath { get; set; }

	/// <summary>
	/// Reads a float from the runtime registry under the key RegistryPath followed by the modifier
	/// name, falling back to 0 when the key is absent.
	/// </summary>
	public float GetMaximalValue(StaticString modifierName)
	{
		return Runtime.Registry.GetValue<float>(RegistryPath + modifierName, 0f);
	}

	/// <summary>
	/// Returns the modifier's share of its group's positive total; a missing group gives 0 without
	/// logging, unlike the other lookups.
	/// </summary>
	public float GetModifierValue(StaticString groupName, StaticString modifierName)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				return this.groups[i].GetModifierNormalizedValue(modifierName);
			}
		}
		return 0f;
	}

	/// <summary>
	/// Returns the value with boosts applied, not divided by the group total.
	/// </summary>
	public float GetModifierValueUnnormalized(StaticString groupName, StaticString modifierName)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				return this.groups[i].GetModifierValue(modifierName);
			}
		}
		Diagnostics.LogError("There was no group in the context for {0} for empire {1}", new object[]
		{
			groupName,
			this.empire.Index
		});
		return 0f;
	}

	public AIContextModifier GetModifier(StaticString groupName, StaticString modifierName)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				return this.groups[i].GetModifier(modifierName);
			}
		}
		Diagnostics.LogError("There was no group in the context for {0} for empire {1}", new object[]
		{
			groupName,
			this.empire.Index
		});
		return null;
	}

	public void InitializeDecisionMaker<T>(StaticString groupName, SimulationDecisionMaker<T> decisionMaker)
	{
		// Outputs are cleared first, so after a missing-group error the decision maker has no
		// outputs rather than stale ones.
		decisionMaker.UnregisterAllOutput();
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				this.groups[i].InitializeDecisionMaker<T>(decisionMaker);
				return;
			}
		}
		Diagnostics.LogError("There was no group in the context for {0} for empire {1}", new object[]
		{
			groupName,
			this.empire.Index
		});
	}

	public void InitializeElementEvaluator<TElement, TContext>(StaticString groupName, System.Type utilityFuctionsClassType, ElementEvaluator<TElement, TContext> elementEvaluator) where TContext : IDecisionMakerContext
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				this.groups[i].InitializeElementEvaluator<TElement, TContext>(utilityFuctionsClassType, elementEvaluator);
				return;
			}
		}
		Diagnostics.LogError("There was no group in the context for {0} for empire {1}", new object[]
		{
			groupName,
			this.empire.Index
		});
	}

	/// <summary>
	/// Unlike RegisterBoosts, this logs a missing group instead of creating it.
	/// </summary>
	public void RegisterBoost(StaticString groupName, StaticString layerName, StaticString modifierName, float boostValue, int timeout = -1)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				this.groups[i].RegisterBoost(modifierName, layerName, boostValue, timeout);
				return;
			}
		}
		Diagnostics.LogError("There was no group in the context for {0} for empire {1}", new object[]
		{
			groupName,
			this.empire.Index
		});
	}

	/// <summary>
	/// A group created here has no modifiers yet, and a group ignores boosts for unknown modifier
	/// names, so on a new group these calls store nothing.
	/// </summary>
	public void RegisterBoosts(StaticString groupName, StaticString layerName, List<AIParameter.AIModifier> boosters, int timeout = -1)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		AIContextGroup aicontextGroup = null;
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				aicontextGroup = this.groups[i];
				break;
			}
		}
		if (aicontextGroup == null)
		{
			aicontextGroup = new AIContextGroup(groupName);
			this.groups.Add(aicontextGroup);
		}
		for (int j = 0; j < boosters.Count; j++)
		{
			aicontextGroup.RegisterBoost(boosters[j].Name, layerName, boosters[j].Value, timeout);
		}
	}

	public void RegisterBoosts(StaticString groupName, StaticString layerName, IEnumerable<AIScoring> boosters, int timeout = -1)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		AIContextGroup aicontextGroup = null;
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				aicontextGroup = this.groups[i];
				break;
			}
		}
		if (aicontextGroup == null)
		{
			aicontextGroup = new AIContextGroup(groupName);
			this.groups.Add(aicontextGroup);
		}
		foreach (AIScoring aiscoring in boosters)
		{
			aicontextGroup.RegisterBoost(aiscoring.Name, layerName, aiscoring.Value, timeout);
		}
	}

	/// <summary>
	/// Applies the same boosts to every group; the boosters sequence is enumerated once per group,
	/// so it has to support repeated enumeration.
	/// </summary>
	public void RegisterBoosts(StaticString layerName, IEnumerable<AIScoring> boosters, int timeout = -1)
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			foreach (AIScoring aiscoring in boosters)
			{
				this.groups[i].RegisterBoost(aiscoring.Name, layerName, aiscoring.Value, timeout);
			}
		}
	}

	/// <summary>
	/// Unlike the other methods, this does not map an empty group name to the default. An existing
	/// group is Reset before the new base values are written, so a modifier missing from the list
	/// keeps its entry and its boosts but has a base of 0.
	/// </summary>
	public void RegisterModifiers(StaticString groupName, IList<AIParameter.AIModifier> modifiers)
	{
		AIContextGroup aicontextGroup = null;
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				aicontextGroup = this.groups[i];
				aicontextGroup.Reset();
				break;
			}
		}
		if (aicontextGroup == null)
		{
			aicontextGroup = new AIContextGroup(groupName);
			this.groups.Add(aicontextGroup);
		}
		for (int j = 0; j < modifiers.Count; j++)
		{
			aicontextGroup.RegisterModifier(modifiers[j].Name, modifiers[j].Value);
		}
	}

	/// <summary>
	/// A missing group or modifier is ignored without logging.
	/// </summary>
	public void RemoveBoost(StaticString groupName, StaticString layerName, StaticString modifierName)
	{
		if (StaticString.IsNullOrEmpty(groupName))
		{
			groupName = AIEntityContext.DefaultGroupName;
		}
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].Name == groupName)
			{
				this.groups[i].RemoveBoost(modifierName, layerName);
				return;
			}
		}
	}

	/// <summary>
	/// Each group's modifiers drop expired boosts and count down the remaining timeouts.
	/// </summary>
	public void TurnUpdate()
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			this.groups[i].TurnUpdate();
		}
	}

	public static StaticString DefaultGroupName = "Default";

	/// <summary>
	/// Used only for the empire index in error messages.
	/// </summary>
	private Empire empire;

	private List<AIContextGroup> groups = new List<AIContextGroup>();
}
