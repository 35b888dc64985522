/*
 * Game event for any encounter state transition, carrying the same EncounterStateChangeEventArgs
 * as the begun and ended events.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEncounterStateChange : GameEvent
{
	public EventEncounterStateChange(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, EventEncounterStateChange.Name, new object[0])
	{
		// Stored as given; the base gets an empty parameter array.
		this.EventArgs = eventArgs;
	}

	public static new StaticString Name = "EventEncounterStateChange";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }
}
