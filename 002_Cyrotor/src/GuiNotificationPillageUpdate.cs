/*
 * Shared base for the pillage notifications; it adds nothing to GuiNotification.
 */
using Cyrotor.Unity.Gui;

public class GuiNotificationPillageUpdate : GuiNotification
{
}
