/// <summary>
/// Carries the data for a deferred solitary unit spawn: garrison GUID, entity GUID, unit design and
/// world position. Both GUIDs and the position are fixed by the constructor; UnitDesign stays
/// publicly writable.
/// </summary>
public class DelayedSolitaryUnitSpawnCommand
{
	public DelayedSolitaryUnitSpawnCommand(GameEntityGUID garrisonGameEntityGUID, GameEntityGUID gameEntityGUID, UnitDesign unitDesign, WorldPosition worldPosition)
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
