/*
 * Plain event, not tied to any empire, that reports which turn ended.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventEndTurn : Event
{
	public EventEndTurn(int turn) : base(EventEndTurn.Name)
	{
		this.Turn = turn;
	}

	public static new StaticString Name = "EventEndTurn";

	public int Turn { get; private set; }
}
