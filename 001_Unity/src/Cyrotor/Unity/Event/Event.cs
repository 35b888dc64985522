namespace Cyrotor.Unity.Event
{
	using System;

	/// <summary>
	/// Something that happened, named by its event name and carrying the parameters it was raised
	/// with. Listeners receive it through IEventService.EventRaise.
	/// </summary>
	public class Event
	{
		public Event(StaticString eventName, params object[] parameters)
		{
			if (StaticString.IsNullOrEmpty(eventName))
			{
				throw new ArgumentException("The event name is null or empty.", "eventName");
			}

			this.EventName = eventName;
			this.Parameters = parameters ?? new object[0];
		}

		public StaticString EventName { get; private set; }

		public object[] Parameters { get; private set; }

		public override string ToString()
		{
			return (string)this.EventName;
		}
	}
}
