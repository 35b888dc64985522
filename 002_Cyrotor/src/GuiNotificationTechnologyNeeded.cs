/*
 * Notification shown when the empire has no research queued. It opens the research screen and
 * removes itself once the queue gains an entry. LoadEvent subscribes to the empire's research
 * queue changes and ReleaseEvent unsubscribes, so the two calls pair up.
 */
using System.ComponentModel;
using Cyrotor.Unity.Event;

public class GuiNotificationTechnologyNeeded : GuiNotification
{
	private DepartmentOfScience departmentOfScience;

	public GuiNotificationTechnologyNeeded()
	{
		base.GuiNotificationPanelType = typeof(GameResearchScreen);
		base.Priority = GuiNotification.GuiNotificationPriority.Medium;
	}

	public override bool CanProcessEndTurn()
	{
		// End of turn is blocked only while the notification is unread and the queue is empty.
		return !base.Unread || this.departmentOfScience.ResearchQueue.Length > 0;
	}

	public override bool LoadEvent(Event raisedEvent)
	{
		if (raisedEvent is EventTechnologyNeeded && base.LoadEvent(raisedEvent))
		{
			EventTechnologyNeeded eventTechnologyNeeded = raisedEvent as EventTechnologyNeeded;
			this.departmentOfScience = eventTechnologyNeeded.Empire.GetAgency<DepartmentOfScience>();
			// Subscribes only after the base load has accepted the event. The department reference
			// kept here is the one ReleaseEvent later unsubscribes from.
			this.departmentOfScience.ResearchQueue.CollectionChanged += this.ResearchQueue_CollectionChanged;
			return true;
		}
		return false;
	}

	public override void ReleaseEvent()
	{
		base.ReleaseEvent();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.ResearchQueue.CollectionChanged -= this.ResearchQueue_CollectionChanged;
			this.departmentOfScience = null;
		}
	}

	private void ResearchQueue_CollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Any change that leaves the queue non-empty destroys the notification through the
		// notification service.
		if (this.departmentOfScience.ResearchQueue.Length > 0)
		{
			base.GuiNotificationService.DestroyNotification(this);
		}
	}
}
