/*
 * Game event telling an empire that a faction was encountered, recording that faction and the
 * world position of the discovery.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFomoriansEncountered : GameEvent
{
	public EventFomoriansEncountered(Cyrotor.Unity.Game.Empire empire, Faction faction, WorldPosition discoveryPosition) : base(empire, EventFomoriansEncountered.Name, new object[0])
	{
		this.Faction = faction;
		// The position is a separate argument, not derived from the faction.
		this.DiscoveryPosition = discoveryPosition;
	}

	public static new StaticString Name = "EventFomoriansEncountered";

	public Faction Faction { get; private set; }

	public WorldPosition DiscoveryPosition { get; private set; }
}
