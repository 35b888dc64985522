namespace Cyrotor.Unity.Gui
{
	using Cyrotor.Unity.Event;

	/// <summary>
	/// A notification that gathers every event of its kind while it is listed: the notification
	/// service gives each new one to the notification already there (AddEvent) instead of making
	/// another.
	/// </summary>
	public class GuiNotificationStackable : global::GuiNotification
	{
		/// <summary>
		/// Takes one more event: it becomes the raised event and the notification is unread again.
		/// False if the event is not taken.
		/// </summary>
		public virtual bool AddEvent(Event notification)
		{
			if (notification == null)
			{
				return false;
			}

			this.RaisedEvent = notification;
			this.Unread = true;
			return true;
		}
	}
}
