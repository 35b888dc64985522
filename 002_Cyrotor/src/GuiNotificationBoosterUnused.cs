/*
 * Notification for unused boosters that accepts only EventBoosterUnused and applies the base
 * tutorial check.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationBoosterUnused : GuiNotification
{
	private List<BoosterDefinition> unusedBoosterList = new List<BoosterDefinition>();

	public GuiNotificationBoosterUnused()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBoosterUnused;
		this.GuiNotificationPanelType = typeof(NotificationPanelBoosterUnused);
	}

	public List<BoosterDefinition> UnusedBoosterList
	{
		get
		{
			return this.unusedBoosterList;
		}
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		// The && short-circuits, so other event types return false before the base is asked. The
		// boolean result of that check is returned directly.
		return notification is EventBoosterUnused && base.LoadEvent(notification);
	}
}
