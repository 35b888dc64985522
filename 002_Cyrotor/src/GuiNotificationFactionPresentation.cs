/*
 * Defines a notification for a faction-presentation event. The constructor reads the auto-popup
 * setting and sets the panel type and normal priority, and LoadEvent accepts only
 * EventFactionPresentation events, leaving the rest of the loading to the base class.
 */
using Cyrotor.Unity.Gui;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationFactionPresentation : GuiNotification
{
    public GuiNotificationFactionPresentation()
    {
        this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationFactionPresentation;
        base.GuiNotificationPanelType = typeof(NotificationPanelFactionPresentation);
        base.Priority = GuiNotificationPriority.Normal;
    }

    public override bool LoadEvent(Event notification)
    {
        if (notification is EventFactionPresentation && base.LoadEvent(notification))
        {
            return true;
        }

        return false;
    }
}
