/*
 * Game event telling one empire that it discovered another, with the world position of the
 * discovery.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMajorFactionDiscovery : GameEvent
{
	public EventMajorFactionDiscovery(Cyrotor.Unity.Game.Empire empire, Empire discoveredEmpire, WorldPosition discoveryPosition) : base(empire, EventMajorFactionDiscovery.Name, new object[0])
	{
		this.DiscoveredEmpire = discoveredEmpire;
		// Stored as given; the discovered empire and the receiving empire are separate arguments.
		this.DiscoveryPosition = discoveryPosition;
	}

	public static new StaticString Name = "EventMajorFactionDiscovery";

	public Empire DiscoveredEmpire { get; private set; }

	public WorldPosition DiscoveryPosition { get; private set; }
}
