/*
 * Game event marking the start of an encounter for an empire, wrapping the encounter's
 * state-change arguments.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEncounterBegun : GameEvent
{
	public EventEncounterBegun(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, EventEncounterBegun.Name, new object[0])
	{
		// Only the arguments are kept here; the base receives an empty parameter array instead of
		// them.
		this.EventArgs = eventArgs;
	}

	public static new StaticString Name = "EventEncounterBegun";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }
}
