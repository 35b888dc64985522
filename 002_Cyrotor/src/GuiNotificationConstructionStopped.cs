/*
 * Mid-priority stackable notification for halted constructions. Besides the inherited element
 * dictionary, it keeps a second dictionary of stop causes keyed by the same context GUID. For each
 * context, the element list and the cause list grow together.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GuiNotificationConstructionStopped : GuiNotificationConstructionStatus
{
	/// <summary>
	/// Index i of a context's cause list matches index i of its element list, because both appends
	/// happen in the same AddEvent call.
	/// </summary>
	protected Dictionary<GameEntityGUID, List<EventConstructionStopped.StopCause>> causeByContext = new Dictionary<GameEntityGUID, List<EventConstructionStopped.StopCause>>();

	public GuiNotificationConstructionStopped()
	{
		base.Priority = GuiNotification.GuiNotificationPriority.Mid;
		this.autoshow = Cyrotor.Unity.Framework.Services.GetService<IGuiNotificationSettingsService>().AutoPopupNotificationConstructionStopped;
		this.GuiNotificationPanelType = typeof(NotificationPanelConstructionStopped);
	}

	public Dictionary<GameEntityGUID, List<EventConstructionStopped.StopCause>> CauseByContext
	{
		get
		{
			return this.causeByContext;
		}
	}

	public override bool AddEvent(global::Cyrotor.Unity.Event.Event notification)
	{
		if (notification is EventConstructionStopped)
		{
			EventConstructionStopped eventConstructionStopped = notification as EventConstructionStopped;
			// The first stop in a context creates its element list; later stops append to it.
			if (this.constructibleByContext.ContainsKey(eventConstructionStopped.Context))
			{
				this.constructibleByContext[eventConstructionStopped.Context].Add(eventConstructionStopped.ConstructibleElement);
			}
			else
			{
				List<ConstructibleElement> list = new List<ConstructibleElement>();
				list.Add(eventConstructionStopped.ConstructibleElement);
				this.constructibleByContext.Add(eventConstructionStopped.Context, list);
			}
			// This follows the same pattern for causes. Two stops in context C give
			// constructibleByContext[C] = [e1, e2] and causeByContext[C] = [c1, c2].
			if (this.causeByContext.ContainsKey(eventConstructionStopped.Context))
			{
				this.causeByContext[eventConstructionStopped.Context].Add(eventConstructionStopped.Cause);
			}
			else
			{
				List<EventConstructionStopped.StopCause> list = new List<EventConstructionStopped.StopCause>();
				list.Add(eventConstructionStopped.Cause);
				this.causeByContext.Add(eventConstructionStopped.Context, list);
			}
			// The base result is returned, but both dictionaries are already updated even if the
			// base rejects the event.
			return base.AddEvent(notification);
		}
		return false;
	}
}
