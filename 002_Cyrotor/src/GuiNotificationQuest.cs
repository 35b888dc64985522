/*
 * Shared base for quest notifications: subclasses set Quest while loading, and FormatDescription
 * fills the first placeholder with the localized title of the GUI element named after the quest
 * definition, or returns empty text when there is none.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationQuest : GuiNotification
{
	public Quest Quest { get; protected set; }

	public GuiNotificationQuest()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelQuest);
		autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationQuest;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		if (guiService.GuiPanelHelper.TryGetGuiElement(Quest.QuestDefinition.Name, out var element))
		{
			return string.Format(base.FormatDescription(baseFormat, guiService), AgeLocalizer.Instance.LocalizeString(element.Title));
		}
		return string.Empty;
	}
}
