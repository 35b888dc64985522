/*
 * Stacks EventPopulationModified events into one notification and records the old and new
 * population for each city GUID, exposed through EvolutionByContext for
 * NotificationPanelPopulationModified.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiNotificationPopulationModified : GuiStackableNotification
{
	public class PopulationEvolution
	{
		public float OldValue;

		public float NewValue;

		public PopulationEvolution(float oldValue, float newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}
	}

	private Dictionary<GameEntityGUID, PopulationEvolution> evolutionByGUID = new Dictionary<GameEntityGUID, PopulationEvolution>();

	public AgePrimitiveImage ConstructionImage;

	public Dictionary<GameEntityGUID, PopulationEvolution> EvolutionByContext
	{
		get
		{
			return evolutionByGUID;
		}
	}

	public GuiNotificationPopulationModified()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationPopulationModified;
		base.GuiNotificationPanelType = typeof(NotificationPanelPopulationModified);
	}

	public override bool LoadEvent(Cyrotor.Unity.Event.Event notification)
	{
		// The first event goes through the same path as the events stacked after it.
		return AddEvent(notification);
	}

	public override bool AddEvent(Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventPopulationModified)
		{
			EventPopulationModified eventPopulationModified = notification as EventPopulationModified;
			// Keyed by city, so a later event for the same city replaces its entry: 4 to 5, then 5
			// to 6, leaves only the pair 5 and 6, not 4 and 6.
			evolutionByGUID[eventPopulationModified.City.GUID] = new PopulationEvolution(eventPopulationModified.OldPopulation, eventPopulationModified.NewPopulation);
			return base.AddEvent(notification);
		}
		return false;
	}
}
