/// <summary>
/// Loads a notification when a quest moves to another step, skips hidden-tagged quests, and keeps
/// both the last completed step and the new step next to the quest.
/// </summary>
public class GuiNotificationQuestStepChanged : GuiNotificationQuest
{
	public int LastCompletedStep { get; private set; }

	public int NewStep { get; private set; }

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventQuestStepChanged)
		{
			EventQuestStepChanged eventQuestStepChanged = notification as EventQuestStepChanged;
			Cyrotor.Diagnostics.Assert(eventQuestStepChanged.Quest != null);
			Cyrotor.Diagnostics.Assert(eventQuestStepChanged.Quest.QuestDefinition != null);
			if (eventQuestStepChanged.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			// These values stay set even if the base loader rejects the event.
			base.Quest = eventQuestStepChanged.Quest;
			LastCompletedStep = eventQuestStepChanged.LastCompletedStep;
			NewStep = eventQuestStepChanged.NewStep;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
