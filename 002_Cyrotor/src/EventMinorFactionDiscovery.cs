/*
 * Game event telling an empire that it discovered a minor faction, with the world position of the
 * discovery.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinorFactionDiscovery : GameEvent
{
	public EventMinorFactionDiscovery(Cyrotor.Unity.Game.Empire empire, MinorFaction minorFaction, WorldPosition discoveryPosition) : base(empire, EventMinorFactionDiscovery.Name, new object[0])
	{
		this.MinorFaction = minorFaction;
		// The position is a separate argument, not derived from the faction.
		this.DiscoveryPosition = discoveryPosition;
	}

	public static new StaticString Name = "EventMinorFactionDiscovery";

	public MinorFaction MinorFaction { get; private set; }

	public WorldPosition DiscoveryPosition { get; private set; }
}
