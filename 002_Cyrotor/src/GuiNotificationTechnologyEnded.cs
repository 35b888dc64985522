/*
 * Stacks technology-completion events and collects the completed technologies for the panel. Only
 * visible, non-silent technology definitions are kept. LoadEvent goes through AddEvent, so the
 * first event is filtered and recorded the same way as later ones.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class GuiNotificationTechnologyEnded : GuiStackableNotification
{
	private List<ConstructibleElement> constructibles = new List<ConstructibleElement>();

	public List<ConstructibleElement> Constructibles
	{
		get
		{
			return this.constructibles;
		}
	}

	public GuiNotificationTechnologyEnded()
	{
		this.autoshow = Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationTechnologyEnded;
		base.GuiNotificationPanelType = typeof(NotificationPanelTechnologyEnded);
	}

	public override bool AddEvent(Event notification)
	{
		if (notification is EventTechnologyEnded)
		{
			EventTechnologyEnded eventTechnologyEnded = notification as EventTechnologyEnded;
			// Non-technology constructibles, silent events and hidden technologies all return
			// false without touching the list.
			if (eventTechnologyEnded.ConstructibleElement is TechnologyDefinition && !eventTechnologyEnded.Silent)
			{
				TechnologyDefinition technologyDefinition = eventTechnologyEnded.ConstructibleElement as TechnologyDefinition;
				if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Hidden)
				{
					// The element is recorded before the base call, and the base call's result
					// becomes this method's result.
					this.constructibles.Add(eventTechnologyEnded.ConstructibleElement);
					return base.AddEvent(notification);
				}
			}
		}
		return false;
	}

	public override bool LoadEvent(Event notification)
	{
		return this.AddEvent(notification);
	}
}
