/*
 * Quest condition node that succeeds when the named step of the behaviour's quest is currently in
 * the given QuestState; it fails if no step is named, the index is out of range, or the states
 * differ.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_ConditionCheck_IsStepOnState : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_IsStepOnState()
	{
		this.StepName = string.Empty;
		// Unstarted doubles as the "not set" value: CheckCondition always fails while State is
		// Unstarted, so this node cannot test for an unstarted step.
		this.State = QuestState.Unstarted;
	}

	[XmlAttribute("StepName")]
	public string StepName { get; set; }

	[XmlAttribute]
	public QuestState State { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, GameEvent gameEvent, params object[] parameters)
	{
		if (!StaticString.IsNullOrEmpty(this.StepName) && this.State != QuestState.Unstarted)
		{
			int stepIndexByName = questBehaviour.Quest.GetStepIndexByName(this.StepName);
			// An unknown step name yields a negative index here, and both that and an index past
			// the StepStates array give Failure.
			if (stepIndexByName >= 0 && stepIndexByName < questBehaviour.Quest.StepStates.Length)
			{
				if (questBehaviour.Quest.StepStates[stepIndexByName] == this.State)
				{
					return Cyrotor.Unity.AI.BehaviourTree.State.Success;
				}
				return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}
}
