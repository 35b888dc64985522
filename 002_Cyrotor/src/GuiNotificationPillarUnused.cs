/*
 * Wraps an EventPillarUnused in a low-priority NotificationPanelPillarUnused notification, rejects
 * any other event type, and takes its auto-popup from the player's notification settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPillarUnused : GuiNotification
{
	public GuiNotificationPillarUnused()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPillarUnused;
		base.GuiNotificationPanelType = typeof(NotificationPanelPillarUnused);
		base.Priority = GuiNotificationPriority.Low;
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event raisedEvent)
	{
		if (raisedEvent is EventPillarUnused && base.LoadEvent(raisedEvent))
		{
			return true;
		}
		return false;
	}
}
