/*
 * Stackable notification listing boosters whose effect has ended. Loading and stacking both go
 * through AddEvent. AddEvent keeps only boosters whose first cost uses a resource named with a
 * "Strategic" or "Luxury" prefix, and records each definition once.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationBoosterEnded : GuiStackableNotification
{
	private List<BoosterDefinition> endedBoosterList = new List<BoosterDefinition>();

	public GuiNotificationBoosterEnded()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationBoosterEnded;
		this.GuiNotificationPanelType = typeof(NotificationPanelBoosterEnded);
	}

	public List<BoosterDefinition> EndedBoosterList
	{
		get
		{
			return this.endedBoosterList;
		}
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventBoosterEnded)
		{
			EventBoosterEnded eventBoosterEnded = notification as EventBoosterEnded;
			// Boosters without costs are ignored, and only the first cost decides whether the
			// booster is listed.
			if (eventBoosterEnded.BoosterDefinition.Costs.Length > 0)
			{
				string resourceName = eventBoosterEnded.BoosterDefinition.Costs[0].ResourceName;
				if (resourceName.StartsWith("Strategic") || resourceName.StartsWith("Luxury"))
				{
					// A repeated definition returns false and is not passed to base.AddEvent. For
					// example, two ended events for the same booster leave one entry.
					if (!this.endedBoosterList.Contains(eventBoosterEnded.BoosterDefinition))
					{
						this.endedBoosterList.Add(eventBoosterEnded.BoosterDefinition);
						return base.AddEvent(notification);
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return false;
	}
}
