/*
 * Tells the player that a medal quest failed, in a low-priority NotificationPanelMedalFailed; the
 * description names the medal and adds a capitalized localized label for another empire.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationMedalFailed : GuiNotification
{
	private Quest quest;

	private string anotherEmpireString;

	public GuiNotificationMedalFailed()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationMedalFailed;
		base.GuiNotificationPanelType = typeof(NotificationPanelMedalFailed);
		base.Priority = GuiNotificationPriority.Low;
		this.anotherEmpireString = AgeLocalizer.Instance.LocalizeString("%AnotherEmpire");
		// Only the first character is upper-cased, so a label "abc" becomes "Abc" while the rest
		// stays as localized.
		this.anotherEmpireString = this.anotherEmpireString[0].ToString().ToUpper() + this.anotherEmpireString.Substring(1);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		EventMedalFailed eventMedalFailed = raisedEvent as EventMedalFailed;
		if (eventMedalFailed != null && base.LoadEvent(raisedEvent))
		{
			quest = eventMedalFailed.Quest;
			return true;
		}
		return false;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		if (guiService.GuiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out var element))
		{
			// Placeholder 0 gets the medal title and placeholder 1 the capitalized label; with no
			// matching element the description is empty.
			return string.Format(base.FormatDescription(baseFormat, guiService), AgeLocalizer.Instance.LocalizeString(element.Title), anotherEmpireString);
		}
		return string.Empty;
	}
}
