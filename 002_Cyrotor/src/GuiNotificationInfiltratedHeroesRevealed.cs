/*
 * Builds a low-priority notification for an EventInfiltratedHeroesRevealed, shown in
 * NotificationPanelInfiltratedHeroesRevealed, with its auto-popup taken from the player's
 * notification settings.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationInfiltratedHeroesRevealed : GuiNotification
{
	public GuiNotificationInfiltratedHeroesRevealed()
	{
		base.Priority = GuiNotificationPriority.Low;
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationInfiltratedHeroesRevealed;
		base.GuiNotificationPanelType = typeof(NotificationPanelInfiltratedHeroesRevealed);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventInfiltratedHeroesRevealed)
		{
			EventInfiltratedHeroesRevealed eventInfiltratedHeroesRevealed = notification as EventInfiltratedHeroesRevealed;
			if (eventInfiltratedHeroesRevealed != null)
			{
				// An event whose CityInfiltratedByMe is not valid is rejected here, so no panel is
				// built for it; only events with a valid city reach the base loader.
				if (!eventInfiltratedHeroesRevealed.CityInfiltratedByMe.IsValid)
				{
					return false;
				}
				return base.LoadEvent(notification);
			}
			return false;
		}
		return false;
	}
}
