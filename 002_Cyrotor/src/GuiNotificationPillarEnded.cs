/*
 * Tells the player in a low-priority NotificationPanelPillarEnded that a pillar has ended,
 * accepting only EventPillarEnded.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPillarEnded : GuiNotification
{
	public GuiNotificationPillarEnded()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPillarEnded;
		base.GuiNotificationPanelType = typeof(NotificationPanelPillarEnded);
		base.Priority = GuiNotificationPriority.Low;
	}

	public override string FormatDescription(string baseFormat, IGuiService guiService)
	{
		// The pillar's localized title comes from the GUI element named by the event's pillar
		// definition name; if the event has another type or no such element exists, the
		// description is empty.
		if (base.RaisedEvent is EventPillarEnded eventPillarEnded && guiService.GuiPanelHelper.TryGetGuiElement(eventPillarEnded.PillarDefinitionName, out var element))
		{
			return string.Format(base.FormatDescription(baseFormat, guiService), AgeLocalizer.Instance.LocalizeString(element.Title));
		}
		return string.Empty;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		if (raisedEvent is EventPillarEnded && base.LoadEvent(raisedEvent))
		{
			return true;
		}
		return false;
	}
}
