/*
 * Keeps a named set of context modifiers and caches the sum of their positive values, so a
 * modifier's value can be read as a share of that sum. The mutators only mark the group dirty, and
 * the getters run Refresh lazily before reading, which recomputes each modifier and the sum. Boost
 * registration and removal address a modifier by name and do nothing when no modifier has that
 * name, while RegisterModifier adds one on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Evaluation;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation.Evaluation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AIContextGroup
{
	public AIContextGroup(StaticString name)
	{
		this.Name = name;
	}

	public StaticString Name { get; set; }

	public AIContextModifier GetModifier(StaticString modifierName)
	{
		if (this.isDirty)
		{
			this.Refresh();
		}
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			if (this.modifiers[i].Name == modifierName)
			{
				return this.modifiers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// GetModifierValue runs first and refreshes if dirty, so overallValue is current when it is
	/// divided. Example: values 3, 1 and -2 give a sum of 4, so the first returns 0.75 and the last
	/// returns -0.5.
	/// </summary>
	public float GetModifierNormalizedValue(StaticString modifierName)
	{
		return this.GetModifierValue(modifierName) / this.overallValue;
	}

	public float GetModifierValue(StaticString modifierName)
	{
		if (this.isDirty)
		{
			this.Refresh();
		}
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			if (this.modifiers[i].Name == modifierName)
			{
				return this.modifiers[i].Value;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Outputs are registered in list order, without refreshing.
	/// </summary>
	public void InitializeDecisionMaker<T>(SimulationDecisionMaker<T> decisionMaker)
	{
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			decisionMaker.RegisterOutput(this.modifiers[i].Name);
		}
	}

	public void InitializeElementEvaluator<TElement, TContext>(System.Type utilityFuctionsClassType, ElementEvaluator<TElement, TContext> elementEvaluator) where TContext : IDecisionMakerContext
	{
		StaticString[] outputs = (from match in this.modifiers
		select match.Name).ToArray<StaticString>();
		elementEvaluator.RegisterOutputs(utilityFuctionsClassType, outputs);
	}

	/// <summary>
	/// An unknown modifier name leaves the group unchanged and not dirty.
	/// </summary>
	public void RegisterBoost(StaticString modifierName, StaticString layerName, float boostValue, int timeout = -1)
	{
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			if (this.modifiers[i].Name == modifierName)
			{
				this.modifiers[i].RegisterBoost(layerName, boostValue, timeout);
				this.isDirty = true;
				return;
			}
		}
	}

	/// <summary>
	/// A new modifier marks the group dirty. An existing one is updated in place and
	/// marks the group dirty.
	/// </summary>
	public void RegisterModifier(StaticString modifierName, float baseValue)
	{
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			if (this.modifiers[i].Name == modifierName)
			{
				this.modifiers[i].BaseValue = baseValue;
				this.isDirty = true;
				return;
			}
		}
		this.modifiers.Add(new AIContextModifier(modifierName, baseValue));
		this.isDirty = true;
	}

	public void RemoveBoost(StaticString modifierName, StaticString layerName)
	{
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			if (this.modifiers[i].Name == modifierName)
			{
				this.modifiers[i].RemoveBoost(layerName);
				this.isDirty = true;
				return;
			}
		}
	}

	/// <summary>
	/// Only base values are zeroed; the modifiers and their boosts stay in the list.
	/// </summary>
	public void Reset()
	{
		this.isDirty = true;
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			this.modifiers[i].BaseValue = 0f;
		}
	}

	public void TurnUpdate()
	{
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			this.modifiers[i].TurnUpdate();
		}
	}

	/// <summary>
	/// Each modifier is refreshed so that boosts registered since the last refresh are folded into
	/// its Value. Only positive values count toward the sum, which keeps it non-negative as the
	/// assert expects.
	/// </summary>
	private void Refresh()
	{
		this.overallValue = 0f;
		for (int i = 0; i < this.modifiers.Count; i++)
		{
			this.modifiers[i].Refresh();
			if (this.modifiers[i].Value > 0f)
			{
				this.overallValue += this.modifiers[i].Value;
			}
		}
		Diagnostics.Assert(this.overallValue >= 0f);
		this.isDirty = false;
	}

	private bool isDirty;

	private float overallValue;

	private List<AIContextModifier> modifiers = new List<AIContextModifier>();
}
