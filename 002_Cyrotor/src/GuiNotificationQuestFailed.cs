/// <summary>
/// Loads a notification when a quest fails, skips medal-category and hidden-tagged quests, and
/// keeps the rank of the failed step alongside the quest.
/// </summary>
public class GuiNotificationQuestFailed : GuiNotificationQuest
{
	public int FailedStepRank { get; private set; }

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventQuestFailed)
		{
			EventQuestFailed eventQuestFailed = notification as EventQuestFailed;
			Cyrotor.Diagnostics.Assert(eventQuestFailed.Quest != null);
			Cyrotor.Diagnostics.Assert(eventQuestFailed.Quest.QuestDefinition != null);
			if (eventQuestFailed.Quest.QuestDefinition.Category == QuestDefinition.CategoryMedal)
			{
				return false;
			}
			if (eventQuestFailed.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			// The quest and the rank are stored even if the base loader then rejects the event.
			base.Quest = eventQuestFailed.Quest;
			FailedStepRank = eventQuestFailed.FailedStepRank;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
