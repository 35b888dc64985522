/// <summary>
/// Pairs a unit GUID with the cell it deploys to. Deployment compacts units by rewriting
/// WorldPosition.
/// </summary>
public class UnitDeployment
{
	// Constructors
	public UnitDeployment(GameEntityGUID unitGUID, WorldPosition worldPosition)
	{
		this.UnitGUID = unitGUID;
		this.WorldPosition = worldPosition;
	}

    // Properties
    public GameEntityGUID UnitGUID { get; set; }
    public WorldPosition WorldPosition { get; set; }
}
