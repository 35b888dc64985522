/// <summary>
/// Loads a notification when a quest completes and skips medal-category quests and hidden-tagged
/// ones; the quest is stored only for events that pass both checks.
/// </summary>
public class GuiNotificationQuestComplete : GuiNotificationQuest
{
	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventQuestComplete)
		{
			EventQuestComplete eventQuestComplete = notification as EventQuestComplete;
			Cyrotor.Diagnostics.Assert(eventQuestComplete.Quest != null);
			Cyrotor.Diagnostics.Assert(eventQuestComplete.Quest.QuestDefinition != null);
			if (eventQuestComplete.Quest.QuestDefinition.Category == QuestDefinition.CategoryMedal)
			{
				return false;
			}
			if (eventQuestComplete.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			// Set before base.LoadEvent because the inherited FormatDescription reads it.
			base.Quest = eventQuestComplete.Quest;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
