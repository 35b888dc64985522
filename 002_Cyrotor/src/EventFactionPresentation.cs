/*
 * Plain event, not scoped to an empire, that carries the faction being presented.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFactionPresentation : Event
{
	public EventFactionPresentation(Faction faction) : base(EventFactionPresentation.Name)
	{
		this.Faction = faction;
	}

	public static new StaticString Name = "EventFactionPresentation";

	public Faction Faction { get; private set; }
}
