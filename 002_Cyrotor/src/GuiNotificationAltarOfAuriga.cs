/*
 * Low-priority altar notification whose auto-popup follows the user setting. It loads only
 * EventAltarOfAuriga and then defers to the base tutorial check.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationAltarOfAuriga : GuiNotification
{
	public GuiNotificationAltarOfAuriga()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationAltarOfAuriga;
		this.GuiNotificationPanelType = typeof(NotificationPanelAltarOfAuriga);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		EventAltarOfAuriga eventAltarOfAuriga = notification as EventAltarOfAuriga;
		// The type test runs first, so base.LoadEvent is never reached for other event types.
		if (eventAltarOfAuriga != null && base.LoadEvent(notification))
		{
			return true;
		}
		return false;
	}
}
