/*
 * Announces an empire's elimination; it derives from plain Event rather than GameEvent, so the
 * empire travels only as the EliminatedEmpire payload.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireEliminated : Event
{
	public EventEmpireEliminated(Cyrotor.Unity.Game.Empire eliminatedEmpire) : base(Name)
	{
		this.EliminatedEmpire = eliminatedEmpire;
	}

	public new static StaticString Name = "EventEmpireEliminated";

	public Cyrotor.Unity.Game.Empire EliminatedEmpire { get; private set; }
}
