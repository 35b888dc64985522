/*
 * Stackable notification for finished constructions. It groups completed elements by context GUID
 * in the inherited dictionary. The base LoadEvent forwards each event here, so the first and later
 * events take the same path.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationConstructionEnded : GuiNotificationConstructionStatus
{
	public GuiNotificationConstructionEnded()
	{
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationConstructionEnded;
		this.GuiNotificationPanelType = typeof(NotificationPanelConstructionEnded);
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventConstructionEnded)
		{
			EventConstructionEnded eventConstructionEnded = notification as EventConstructionEnded;
			// The first element for a context creates its list and later ones append. For example,
			// two completions in context C give one key C with two elements.
			if (this.constructibleByContext.ContainsKey(eventConstructionEnded.Context))
			{
				this.constructibleByContext[eventConstructionEnded.Context].Add(eventConstructionEnded.ConstructibleElement);
			}
			else
			{
				List<ConstructibleElement> list = new List<ConstructibleElement>();
				list.Add(eventConstructionEnded.ConstructibleElement);
				this.constructibleByContext.Add(eventConstructionEnded.Context, list);
			}
			// The dictionary is updated before the base is asked, so entries remain even if
			// base.AddEvent returns false.
			return base.AddEvent(notification);
		}
		return false;
	}
}
