/*
 * Game event recording that a pillar ended at a world position, naming the pillar's definition.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPillarEnded : GameEvent
{
	public EventPillarEnded(Cyrotor.Unity.Game.Empire empire, WorldPosition worldPosition, StaticString pillarDefinitionName) : base(empire, EventPillarEnded.Name, new object[0])
	{
		this.WorldPosition = worldPosition;
		// The definition is kept by name only, not as a definition object.
		this.PillarDefinitionName = pillarDefinitionName;
	}

	public static new StaticString Name = "EventPillarEnded";

	public WorldPosition WorldPosition { get; private set; }

	public StaticString PillarDefinitionName { get; private set; }
}
