/*
 * Game event recording the region an empire controlled, under the first-oceanic-region name, and a
 * world position.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFirstOceanicRegionControlled : GameEvent
{
	public EventFirstOceanicRegionControlled(Cyrotor.Unity.Game.Empire empire, Region region, WorldPosition worldPosition) : base(empire, EventFirstOceanicRegionControlled.Name, new object[0])
	{
		this.Region = region;
		// The position is stored separately from the region, so handlers can use it without
		// reading the region.
		this.WorldPosition = worldPosition;
	}

	public static new StaticString Name = "EventFirstOceanicRegionControlled";

	public Region Region { get; private set; }

	public WorldPosition WorldPosition { get; private set; }
}
