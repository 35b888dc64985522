/*
 * Mid-priority stackable notification that lists starving cities. LoadEvent and AddEvent share one
 * path, and each EventCityStarvation appends its city's GUID.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationCityStarvation : GuiStackableNotification
{
	public AgePrimitiveImage ConstructionImage;

	private List<GameEntityGUID> starvingCities = new List<GameEntityGUID>();

	public GuiNotificationCityStarvation()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationCityStarvation;
		this.GuiNotificationPanelType = typeof(NotificationPanelCityStarvation);
	}

	public List<GameEntityGUID> StarvingCities
	{
		get
		{
			return this.starvingCities;
		}
	}

	public override bool LoadEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		return this.AddEvent(notification);
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventCityStarvation)
		{
			EventCityStarvation eventCityStarvation = notification as EventCityStarvation;
			// There is no duplicate check, so a city reported twice appears twice, unlike the
			// idle-city list.
			this.StarvingCities.Add(eventCityStarvation.City.GUID);
			// The GUID is added before base.AddEvent, so it stays even if the base rejects the
			// event.
			return base.AddEvent(notification);
		}
		return false;
	}
}
