namespace Cyrotor.Unity.Event
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Raises each notified event to the listeners of EventRaise, in the order of notification. An
	/// event notified while another is being raised waits until the first has reached every
	/// listener.
	/// </summary>
	public class EventManager : Manager, IService, IEventService
	{
		private Queue<Event> pendingEvents = new Queue<Event>();

		private bool raising;

		public event EventHandler<EventRaiseEventArgs> EventRaise;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IEventService>(this);
		}

		public void Notify(Event raisedEvent)
		{
			if (raisedEvent == null)
			{
				throw new ArgumentNullException("raisedEvent");
			}

			this.pendingEvents.Enqueue(raisedEvent);
			if (this.raising)
			{
				return;
			}

			this.raising = true;
			try
			{
				while (this.pendingEvents.Count > 0)
				{
					this.OnEventRaise(this.pendingEvents.Dequeue());
				}
			}
			finally
			{
				this.raising = false;
			}
		}

		protected virtual void OnEventRaise(Event raisedEvent)
		{
			EventHandler<EventRaiseEventArgs> handler = this.EventRaise;
			if (handler == null)
			{
				return;
			}

			// A failing listener is logged, so the others still receive the event.
			EventRaiseEventArgs eventArgs = new EventRaiseEventArgs(raisedEvent);
			Delegate[] listeners = handler.GetInvocationList();
			for (int index = 0; index < listeners.Length; index++)
			{
				try
				{
					((EventHandler<EventRaiseEventArgs>)listeners[index])(this, eventArgs);
				}
				catch (Exception exception)
				{
					Diagnostics.LogError("Exception caught while raising the event '{0}': {1}", raisedEvent.EventName, exception);
				}
			}
		}

		protected override void Releasing()
		{
			base.Releasing();
			this.pendingEvents.Clear();
		}
	}
}
