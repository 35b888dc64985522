namespace Cyrotor.Unity.Event
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Raises events to every listener of EventRaise.
	/// </summary>
	public interface IEventService : IService
	{
		event EventHandler<EventRaiseEventArgs> EventRaise;

		void Notify(Event raisedEvent);
	}
}
