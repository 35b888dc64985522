/*
 * Game event reporting destroyed orbs as parallel arrays of positions and quantities, with the
 * same shape as EventOrbChange.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOrbDestroyed : GameEvent
{
	public EventOrbDestroyed(Cyrotor.Unity.Game.Empire empire, WorldPosition[] worldPositions, int[] orbsQuantity) : base(empire, EventOrbDestroyed.Name, new object[0])
	{
		this.WorldPositions = worldPositions;
		// Array references are stored directly, so later changes by the caller show through.
		this.OrbsQuantity = orbsQuantity;
	}

	public static new StaticString Name = "EventOrbDestroyed";

	public WorldPosition[] WorldPositions { get; private set; }

	public int[] OrbsQuantity { get; private set; }
}
