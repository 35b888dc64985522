/*
 * Holds the working state of one quest: owning empire, named target groups, tags, position,
 * definition, quest variables, and a set of quest variables kept per empire index. Per-empire
 * lists are created lazily, either on first read of the current empire's list or on first add.
 * AddGlobalVariable updates a same-named variable in place or else appends a new one. Empire must
 * be set before GlobalQuestVariablesCurrentEmpire is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Simulation;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class QuestManagerState
{
	public QuestManagerState()
	{
		this.Targets = new Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>>();
		this.Tags = new Tags();
		this.GlobalQuestVariables = new Dictionary<int, List<QuestVariable>>();
	}

	public Empire Empire { get; set; }

	public Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> Targets { get; private set; }

	public Tags Tags { get; set; }

	public WorldPosition WorldPosition { get; set; }

	public QuestDefinition QuestDefinition { get; set; }

	public IEnumerable<QuestVariable> QuestVariables { get; set; }

	public Dictionary<int, List<QuestVariable>> GlobalQuestVariables { get; private set; }

	public List<QuestVariable> GlobalQuestVariablesCurrentEmpire
	{
		get
		{
			// Needs Empire set, since its Index is read; an empty list is registered on first
			// access so callers can append to the returned list directly.
			bool isMissing = !this.GlobalQuestVariables.ContainsKey(this.Empire.Index);
			if (isMissing)
			{
				this.GlobalQuestVariables.Add(this.Empire.Index, new List<QuestVariable>());
			}
			return this.GlobalQuestVariables[this.Empire.Index];
		}
	}

	public void AddTargets(StaticString name, IEnumerable<SimulationObjectWrapper> targets)
	{
		// Dictionary.Add throws ArgumentException on a duplicate key, so each target name can be
		// registered only once.
		this.Targets.Add(name, targets);
	}

	public void AddTargets(StaticString name, SimulationObjectWrapper targets)
	{
		// Wraps the single object in a one-element array so both overloads store the same shape.
		this.Targets.Add(name, new SimulationObjectWrapper[]
		{
			targets
		});
	}

	public void AddGlobalVariable(int empireIndex, QuestVariable questVariable)
	{
		Diagnostics.Log("[Quest] Adding global quest variable: {0} = {1} for empire {2}", new object[]
		{
			questVariable.Name,
			questVariable.Object,
			empireIndex
		});
		bool isMissing = !this.GlobalQuestVariables.ContainsKey(empireIndex);
		if (isMissing)
		{
			this.GlobalQuestVariables.Add(empireIndex, new List<QuestVariable>());
			// Stores a new QuestVariable built from the name and object, not the caller's
			// instance.
			this.GlobalQuestVariables[empireIndex].Add(new QuestVariable(questVariable.Name, questVariable.Object));
		}
		else
		{
			// Matches by name; adds happen only when no match exists, so this method alone never
			// creates duplicate names.
			QuestVariable existingVariable = (from variable in this.GlobalQuestVariables[empireIndex]
			where variable.Name == questVariable.Name
			select variable).FirstOrDefault<QuestVariable>();
			bool exists = existingVariable != null;
			if (exists)
			{
				// The stored entry keeps its identity and only its Object is replaced.
				existingVariable.Object = questVariable.Object;
			}
			else
			{
				this.GlobalQuestVariables[empireIndex].Add(new QuestVariable(questVariable.Name, questVariable.Object));
			}
		}
	}

	public void AddGlobalVariable(int empireIndex, string variableName, IGameEntity gameEntity)
	{
		this.AddGlobalVariable(empireIndex, new QuestVariable(variableName, gameEntity));
	}
}
