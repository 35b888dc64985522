/*
 * Game event marking the end of an encounter for an empire; it has the same shape as
 * EventEncounterBegun.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEncounterEnded : GameEvent
{
	public EventEncounterEnded(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, EventEncounterEnded.Name, new object[0])
	{
		// The arguments object is stored by reference and is not checked for null.
		this.EventArgs = eventArgs;
	}

	public static new StaticString Name = "EventEncounterEnded";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }
}
