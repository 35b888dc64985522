/*
 * Tells the player that a medal quest was completed, in a low-priority
 * NotificationPanelMedalCompleted, naming the medal by the localized title of the GUI element
 * registered under the quest definition's name.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationMedalCompleted : GuiNotification
{
	private Quest quest;

	public GuiNotificationMedalCompleted()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMedalCompleted;
		base.GuiNotificationPanelType = typeof(NotificationPanelMedalCompleted);
		base.Priority = GuiNotificationPriority.Low;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		EventMedalCompleted eventMedalCompleted = raisedEvent as EventMedalCompleted;
		if (eventMedalCompleted != null && base.LoadEvent(raisedEvent))
		{
			// The quest is kept only after the base loader accepts the event; FormatDescription
			// relies on it being set.
			quest = eventMedalCompleted.Quest;
			return true;
		}
		return false;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		if (guiService.GuiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out var element))
		{
			return string.Format(base.FormatDescription(baseFormat, guiService), AgeLocalizer.Instance.LocalizeString(element.Title));
		}
		return string.Empty;
	}
}
