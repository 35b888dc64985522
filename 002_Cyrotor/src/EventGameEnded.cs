/*
 * Plain event, not tied to an empire, that carries no data.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventGameEnded : Event
{
	public EventGameEnded() : base(EventGameEnded.Name)
	{
	}

	public static new StaticString Name = "EventGameEnded";
}
