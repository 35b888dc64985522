using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;

/// <summary>
/// Base for quest nodes that wait for a game event of type T. The event is the first parameter
/// the quest behaviour is executed with; any other execution leaves the node waiting. The typed
/// Execute answers Running while the event seen is not the awaited one: the node then answers
/// Idle, so that the quest behaviour (which runs its tree only while Idle) executes it again on
/// the next event.
/// </summary>
public abstract class QuestBehaviourTreeNode_Decorator<T> : BehaviourTreeNode where T : Event
{
	protected QuestBehaviourTreeNode_Decorator()
	{
		this.QuestInitiatorFilter = QuestInitiatorFilter.AllEmpires;
	}

	/// <summary>
	/// Which empires' events may satisfy the node, seen from the quest's initiator.
	/// </summary>
	[XmlAttribute]
	public QuestInitiatorFilter QuestInitiatorFilter { get; set; }

	[XmlElement("ConditionCheck")]
	public QuestBehaviourTreeNode_ConditionCheck[] ConditionChecks { get; set; }

	public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		if (questBehaviour == null)
		{
			return State.Invalid;
		}

		T e = (parameters != null && parameters.Length > 0) ? parameters[0] as T : null;
		if (e == null)
		{
			// Not the awaited event: keep waiting.
			return State.Idle;
		}

		State state = this.Execute(questBehaviour, e, parameters);
		if (state == State.Running)
		{
			return State.Idle;
		}

		return state;
	}

	public override bool Initialize(BehaviourTree behaviourTree)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		return questBehaviour != null && this.Initialize(questBehaviour);
	}

	public override object Clone()
	{
		QuestBehaviourTreeNode_Decorator<T> clone = (QuestBehaviourTreeNode_Decorator<T>)base.Clone();
		if (this.ConditionChecks != null)
		{
			clone.ConditionChecks = new QuestBehaviourTreeNode_ConditionCheck[this.ConditionChecks.Length];
			for (int index = 0; index < this.ConditionChecks.Length; index++)
			{
				clone.ConditionChecks[index] = (this.ConditionChecks[index] != null) ? (QuestBehaviourTreeNode_ConditionCheck)this.ConditionChecks[index].Clone() : null;
			}
		}

		return clone;
	}

	protected abstract State Execute(QuestBehaviour questBehaviour, T e, params object[] parameters);

	/// <summary>
	/// Initializes the condition checks; every one is initialized even after one has failed.
	/// </summary>
	protected virtual bool Initialize(QuestBehaviour questBehaviour)
	{
		bool result = true;
		if (this.ConditionChecks != null)
		{
			for (int index = 0; index < this.ConditionChecks.Length; index++)
			{
				if (this.ConditionChecks[index] != null && !this.ConditionChecks[index].Initialize(questBehaviour))
				{
					result = false;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Success when every condition check passes (an inverted check passes when it fails), Failure
	/// at the first one that does not. A node without checks passes.
	/// </summary>
	protected State CheckConditions(QuestBehaviour questBehaviour, T e, params object[] parameters)
	{
		if (this.ConditionChecks == null)
		{
			return State.Success;
		}

		GameEvent gameEvent = e as GameEvent;
		for (int index = 0; index < this.ConditionChecks.Length; index++)
		{
			QuestBehaviourTreeNode_ConditionCheck conditionCheck = this.ConditionChecks[index];
			if (conditionCheck == null)
			{
				continue;
			}

			bool passed = conditionCheck.CheckCondition(questBehaviour, gameEvent, parameters) == State.Success;
			if (passed == conditionCheck.Inverted)
			{
				return State.Failure;
			}
		}

		return State.Success;
	}

	/// <summary>
	/// Checks the empire of a game event against the filter; an event of no empire passes only
	/// the AllEmpires filter.
	/// </summary>
	protected bool CheckAgainstQuestInitiatorFilter(QuestBehaviour questBehaviour, GameEvent gameEvent, QuestInitiatorFilter questInitiatorFilter)
	{
		return this.CheckAgainstQuestInitiatorFilter(questBehaviour, (gameEvent != null) ? gameEvent.Empire as global::Empire : null, questInitiatorFilter);
	}

	/// <summary>
	/// Empire: the initiator itself; OtherEmpires: any other; Allies and Enemies: the empires the
	/// initiator is in alliance or at war with.
	/// </summary>
	protected bool CheckAgainstQuestInitiatorFilter(QuestBehaviour questBehaviour, global::Empire empire, QuestInitiatorFilter questInitiatorFilter)
	{
		if (questInitiatorFilter == QuestInitiatorFilter.AllEmpires)
		{
			return true;
		}

		if (empire == null || questBehaviour.Initiator == null)
		{
			return false;
		}

		switch (questInitiatorFilter)
		{
		case QuestInitiatorFilter.Empire:
			return empire == questBehaviour.Initiator;
		case QuestInitiatorFilter.OtherEmpires:
			return empire != questBehaviour.Initiator;
		case QuestInitiatorFilter.Allies:
		case QuestInitiatorFilter.Enemies:
		{
			if (empire == questBehaviour.Initiator)
			{
				return false;
			}

			DepartmentOfForeignAffairs departmentOfForeignAffairs = questBehaviour.Initiator.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs == null)
			{
				return false;
			}

			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
			if (diplomaticRelation == null || diplomaticRelation.State == null)
			{
				return false;
			}

			StaticString stateName = (questInitiatorFilter == QuestInitiatorFilter.Allies) ? DiplomaticRelationState.Names.Alliance : DiplomaticRelationState.Names.War;
			return diplomaticRelation.State.Name == stateName;
		}
		}

		return false;
	}

	/// <summary>
	/// Sets the quest variable of that name, adding it if the quest has none; an empty name sets
	/// nothing.
	/// </summary>
	protected void UpdateQuestVariable(QuestBehaviour questBehaviour, string varName, object value)
	{
		if (string.IsNullOrEmpty(varName))
		{
			return;
		}

		QuestVariable questVariable = questBehaviour.QuestVariables.Find((QuestVariable match) => match.Name == varName);
		if (questVariable == null)
		{
			questBehaviour.QuestVariables.Add(new QuestVariable(varName, value));
			return;
		}

		questVariable.Object = value;
	}
}
