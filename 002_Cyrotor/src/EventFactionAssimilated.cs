/*
 * Game event telling an empire about a faction, together with a flag saying whether it was
 * assimilated.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFactionAssimilated : GameEvent
{
	public EventFactionAssimilated(Cyrotor.Unity.Game.Empire empire, Faction faction, bool assimilated) : base(empire, EventFactionAssimilated.Name, new object[0])
	{
		this.Assimilated = assimilated;
		this.Faction = faction;
	}

	public static new StaticString Name = "EventFactionAssimilated";

	/// <summary>
	/// Both true and false are carried, so one event type covers either outcome.
	/// </summary>
	public bool Assimilated { get; private set; }

	public Faction Faction { get; private set; }
}
