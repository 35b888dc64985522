/*
 * Game event reporting orb changes for an empire as parallel arrays of world positions and orb
 * quantities.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOrbChange : GameEvent
{
	public EventOrbChange(Cyrotor.Unity.Game.Empire empire, WorldPosition[] worldPositions, int[] orbsQuantity) : base(empire, EventOrbChange.Name, new object[0])
	{
		this.WorldPositions = worldPositions;
		// Both arrays are stored as given, with no check that they have the same length.
		this.OrbsQuantity = orbsQuantity;
	}

	public static new StaticString Name = "EventOrbChange";

	public WorldPosition[] WorldPositions { get; private set; }

	public int[] OrbsQuantity { get; private set; }
}
