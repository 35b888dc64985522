/// <summary>
/// Loads a notification when a quest begins and skips quests whose definition carries the hidden
/// tag; the quest is stored before the base loader runs, so the inherited FormatDescription can use
/// it.
/// </summary>
public class GuiNotificationQuestBegun : GuiNotificationQuest
{
	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventQuestBegun)
		{
			EventQuestBegun eventQuestBegun = notification as EventQuestBegun;
			Cyrotor.Diagnostics.Assert(eventQuestBegun.Quest != null);
			Cyrotor.Diagnostics.Assert(eventQuestBegun.Quest.QuestDefinition != null);
			if (eventQuestBegun.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			base.Quest = eventQuestBegun.Quest;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
