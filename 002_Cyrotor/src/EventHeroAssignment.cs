/*
 * Hero event recording a move between garrisons; the hero is kept by the base as a GUID, and both
 * assignments are kept here.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroAssignment : EventHeroBase
{
	public EventHeroAssignment(Cyrotor.Unity.Game.Empire empire, Unit unit, IGarrison lastAssignment, IGarrison newAssignment) : base(empire, unit, EventHeroAssignment.Name)
	{
		// Both garrisons are stored without null checks, so either may be null.
		this.LastAssignment = lastAssignment;
		this.NewAssignment = newAssignment;
	}

	public static new StaticString Name = "EventHeroAssignment";

	public IGarrison LastAssignment { get; private set; }

	public IGarrison NewAssignment { get; private set; }
}
