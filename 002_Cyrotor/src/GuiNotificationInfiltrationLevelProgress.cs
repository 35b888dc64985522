/*
 * Gathers EventInfiltrationLevelProgress events into one stackable notification and keeps a list
 * of hero GUIDs, exposed through PromotedHeroes. LoadEvent and AddEvent share one path, so the
 * first event and every later event stacked onto the notification add their hero the same way.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationInfiltrationLevelProgress : GuiStackableNotification
{
	protected List<GameEntityGUID> promotedHeroes = new List<GameEntityGUID>();

	public List<GameEntityGUID> PromotedHeroes
	{
		get
		{
			return this.promotedHeroes;
		}
	}

	public GuiNotificationInfiltrationLevelProgress()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationInfiltrationLevelProgress;
		base.Priority = GuiNotificationPriority.Low;
		base.GuiNotificationPanelType = typeof(NotificationPanelInfiltrationLevelProgress);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventInfiltrationLevelProgress)
		{
			EventInfiltrationLevelProgress eventInfiltrationLevelProgress = notification as EventInfiltrationLevelProgress;
			// A hero promoted twice is listed once, but each event is still passed on to the base
			// stack.
			if (!this.PromotedHeroes.Contains(eventInfiltrationLevelProgress.HeroGUID))
			{
				this.promotedHeroes.Add(eventInfiltrationLevelProgress.HeroGUID);
			}
			return base.AddEvent(notification);
		}
		return false;
	}
}
