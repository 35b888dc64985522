/// <summary>
/// Holds what a deferred colossus spawn needs: a garrison GUID, the new entity's GUID, a world
/// position and a unit design. Only UnitDesign can be replaced after construction.
/// </summary>
public class DelayedColossusSpawnCommand
{
	public DelayedColossusSpawnCommand(GameEntityGUID garrisonGameEntityGUID, GameEntityGUID gameEntityGUID, UnitDesign unitDesign, WorldPosition worldPosition)
	{
		this.GarrisonGameEntityGUID = garrisonGameEntityGUID;
		this.GameEntityGUID = gameEntityGUID;
		this.WorldPosition = worldPosition;
		this.UnitDesign = unitDesign;
	}

	public GameEntityGUID GarrisonGameEntityGUID { get; private set; }

	public GameEntityGUID GameEntityGUID { get; private set; }

	public WorldPosition WorldPosition { get; private set; }

	public UnitDesign UnitDesign { get; set; }
}
