/*
 * Defines a notification for the first colossus created. Its panel type, priority and auto-popup
 * setting are fixed at construction, and it takes the unit name from an accepted event.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationFirstColossusCreated : GuiNotification
{
  
    public GuiNotificationFirstColossusCreated()
    {
        this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationFirstColossusCreated;
        base.GuiNotificationPanelType = typeof(NotificationPanelFirstColossusCreated);
        base.Priority = GuiNotificationPriority.Normal;
    }
	
	public StaticString UnitName { get; private set; }
	
    public override bool LoadEvent(Event notification)
    {
        if (notification is EventFirstColossusCreated && base.LoadEvent(notification))
        {
			EventFirstColossusCreated eventFirstWonder = notification as EventFirstColossusCreated;
			// UnitName is copied only after the base load succeeds, so a rejected event leaves the
			// previous value in place.
			UnitName = eventFirstWonder.UnitName;
            return true;
        }

        return false;
    }
}
