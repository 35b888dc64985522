/*
 * Game event recording orbs collected at one world position: the quantity and the GUID of the
 * collecting entity.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOrbsCollected : GameEvent
{
	public EventOrbsCollected(Cyrotor.Unity.Game.Empire empire, WorldPosition worldPosition, int orbsQuantity, GameEntityGUID collectorEntityGUID) : base(empire, EventOrbsCollected.Name, new object[0])
	{
		this.WorldPosition = worldPosition;
		this.OrbsQuantity = orbsQuantity;
		// The collector is kept by GUID, so handlers must look up the entity themselves.
		this.CollectorEntityGUID = collectorEntityGUID;
	}

	public static new StaticString Name = "EventOrbsCollected";

	public WorldPosition WorldPosition { get; private set; }

	public int OrbsQuantity { get; private set; }

	public GameEntityGUID CollectorEntityGUID { get; private set; }
}
