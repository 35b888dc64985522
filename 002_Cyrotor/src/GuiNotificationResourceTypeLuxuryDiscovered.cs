/*
 * Sets up the resource-discovered notification for luxury resources with its own auto-popup
 * setting and panel, and reuses the parent's deposit grouping.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationResourceTypeLuxuryDiscovered : GuiNotificationResourceDiscovered
{
	public GuiNotificationResourceTypeLuxuryDiscovered()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationResourceTypeLuxuryDiscovered;
		base.GuiNotificationPanelType = typeof(NotificationPanelResourceTypeLuxuryDiscovered);
	}
}
