/*
 * Holds one map position, set once by the constructor and read through IWorldPositionable.
 */
using Cyrotor;

public class MapBoostSpawnInfo : IWorldPositionable
{
	public MapBoostSpawnInfo(WorldPosition worldPosition)
	{
		this.WorldPosition = worldPosition;
	}
	
    public WorldPosition WorldPosition { get; private set; }
}
