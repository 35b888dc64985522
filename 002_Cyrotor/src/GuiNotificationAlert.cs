/*
 * Alert notification that pops up automatically at mid priority and loads only alert events that
 * carry a message.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class GuiNotificationAlert : GuiNotification
{
	public GuiNotificationAlert()
	{
		base.GuiNotificationPanelType = typeof(NotificationPanelAlert);
		this.autoshow = true;
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event e)
	{
		if (e is EventAlert)
		{
			EventAlert eventAlert = e as EventAlert;
			// An alert whose Message is null or empty is dropped, and LoadEvent returns false.
			if (eventAlert != null && !string.IsNullOrEmpty(eventAlert.Message))
			{
				return base.LoadEvent(e);
			}
		}
		return false;
	}
}
