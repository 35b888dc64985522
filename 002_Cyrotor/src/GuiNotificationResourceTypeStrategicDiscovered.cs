/*
 * Sets up the resource-discovered notification for strategic resources with its own auto-popup
 * setting and panel, and keeps the parent's deposit grouping unchanged.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationResourceTypeStrategicDiscovered : GuiNotificationResourceDiscovered
{
	public GuiNotificationResourceTypeStrategicDiscovered()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationResourceTypeStrategicDiscovered;
		base.GuiNotificationPanelType = typeof(NotificationPanelResourceTypeStrategicDiscovered);
	}
}
