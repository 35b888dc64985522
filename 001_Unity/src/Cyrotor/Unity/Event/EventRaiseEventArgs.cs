/*
 * Hands the raised event to each listener of IEventService.EventRaise.
 */
namespace Cyrotor.Unity.Event
{
	using System;

	public class EventRaiseEventArgs : EventArgs
	{
		public EventRaiseEventArgs(Event raisedEvent)
		{
			this.RaisedEvent = raisedEvent;
		}

		public Event RaisedEvent { get; private set; }
	}
}
