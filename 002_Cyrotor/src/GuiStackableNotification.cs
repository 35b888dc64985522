/*
 * Adds nothing to GuiNotificationStackable; each stackable notification in this set derives from
 * this class.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class GuiStackableNotification : GuiNotificationStackable
{
}
