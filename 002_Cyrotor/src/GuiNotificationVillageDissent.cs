/*
 * Stacks village-dissent events and collects the affected villages in arrival order. LoadEvent
 * goes through AddEvent, so the first event and later events pass the same checks.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationVillageDissent : GuiStackableNotification
{
	public List<Village> Villages { get; private set; }

	public GuiNotificationVillageDissent()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationVillageDissent;
		base.GuiNotificationPanelType = typeof(NotificationPanelVillageDissent);
		base.Priority = GuiNotification.GuiNotificationPriority.Low;
		this.Villages = new List<Village>();
	}

	public override bool AddEvent(Event raisedEvent)
	{
		// The base load must accept the event before the village checks run. The result is
		// returned here without a base AddEvent call.
		if (raisedEvent is EventVillageDissent && base.LoadEvent(raisedEvent))
		{
			EventVillageDissent eventVillageDissent = raisedEvent as EventVillageDissent;
			// A village qualifies only if its region's city belongs to the event's empire and the
			// instigator is a different empire. Repeated villages are not filtered out.
			if (eventVillageDissent != null && eventVillageDissent.Village != null && eventVillageDissent.Village.Region.City != null && eventVillageDissent.Village.Region.City.Empire == eventVillageDissent.Empire && eventVillageDissent.Instigator != eventVillageDissent.Empire)
			{
				this.Villages.Add(eventVillageDissent.Village);
				return true;
			}
		}
		return false;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		return this.AddEvent(raisedEvent);
	}
}
