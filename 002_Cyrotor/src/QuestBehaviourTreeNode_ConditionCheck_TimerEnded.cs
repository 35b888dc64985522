/*
 * Quest behaviour-tree condition that succeeds once a set number of turns has passed since a timer
 * started. The timer is a quest variable whose Object holds the start turn, and the current turn
 * comes from the game of the relevant empire. When TimerLocalizationKey is set, the node pushes a
 * localization update. Initialize shows the full turn count, and each check then shows the turns
 * remaining.
 */
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_ConditionCheck_TimerEnded : QuestBehaviourTreeNode_ConditionCheck
{
	public QuestBehaviourTreeNode_ConditionCheck_TimerEnded()
	{
	}

	[XmlAttribute("TimerVarName")]
	public string TimerVarName { get; set; }

	[XmlAttribute("TurnCountBeforeTimeOut")]
	public int TurnCountBeforeTimeOut { get; set; }

	[XmlAttribute("TimerLocalizationKey")]
	public string TimerLocalizationKey { get; set; }

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, Cyrotor.Unity.Event.GameEvent gameEvent, params object[] parameters)
	{
		// The variable is looked up on every check, so a timer started after Initialize is still
		// found.
		QuestVariable timerValue = questBehaviour.GetQuestVariableByName(this.TimerVarName);

		if (timerValue == null)
		{
			Cyrotor.Diagnostics.LogError("QuestBehaviourTreeNode_ConditionCheck_TimerEnded, Timer '{0}' isn't started, you can't check it.", new System.Object[] { this.TimerVarName });
			
			// Fail successfull to avoid quest being broken.
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}

		// The empire from the triggering event is used when there is one; otherwise the quest
		// initiator supplies the game whose Turn is read.
		Empire empire = gameEvent != null ? gameEvent.Empire as Empire : questBehaviour.Initiator;
		// The variable's Object must be a boxed int start turn for this unboxing to work.
		int turnStart = (int)timerValue.Object;
		int currentTurn = empire.PlayerControllers.Client.GameInterface.Game.Turn;
		int turnDiff = currentTurn - turnStart;
		// Example: start 4, current 7, timeout 5 gives a diff of 3 and 2 remaining, so Failure. At
		// turn 9 the diff is 5, so Success. Remaining goes negative past the timeout.
		int turnRemaining = this.TurnCountBeforeTimeOut - turnDiff;

		// The update is pushed before the result is decided, so the displayed count refreshes on
		// the final, successful check too.
		if (!string.IsNullOrEmpty(this.TimerLocalizationKey))
		{
			QuestInstruction_UpdateLocalizationVariable updateLocalizationInstruction = new QuestInstruction_UpdateLocalizationVariable(this.TimerLocalizationKey, turnRemaining.ToString());
			questBehaviour.Push(updateLocalizationInstruction);
		}

		if (turnDiff >= TurnCountBeforeTimeOut)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// This seeds the displayed value with the full timeout before any turn has been counted.
		if (!string.IsNullOrEmpty(this.TimerLocalizationKey))
		{
			QuestInstruction_UpdateLocalizationVariable updateLocalizationInstruction = new QuestInstruction_UpdateLocalizationVariable(this.TimerLocalizationKey, this.TurnCountBeforeTimeOut.ToString());
			questBehaviour.Push(updateLocalizationInstruction);
		}

		return base.Initialize(questBehaviour);
	}
}
