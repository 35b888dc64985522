/// <summary>
/// Builds a deployment zone from a deployment area. The center and facing are copied, and the
/// bounds are the area's widened by one tile on every side. Each grid cell is then converted to a
/// world tile, marked in the grid and listed when valid. A null deployment leaves the zone empty
/// with no grid.
/// </summary>
public class BattleZone_Deployment : BattleZone
{
    #region Constructors
    public BattleZone_Deployment(Deployment deployment, WorldParameters worldParameters) : base(worldParameters)
    {
        this.Initialize(deployment);
    }
    #endregion

    #region Methods
    private void Initialize(Deployment deployment)
    {
        if (deployment == null)
        {
            return;
        }
        this.CenterWorldPosition = deployment.DeploymentArea.Center;
        this.Forward = deployment.DeploymentArea.Forward;
        // One-tile margin on each side: area columns -2 to 2 give zone columns -3 to 3, a width of
        // 7.
        this.MinColumn = deployment.DeploymentArea.MinColumn - 1;
        this.MaxColumn = deployment.DeploymentArea.MaxColumn + 1;
        this.MinRow = deployment.DeploymentArea.MinRow - 1;
        this.MaxRow = deployment.DeploymentArea.MaxRow + 1;
        this.availableTiles = new Cyrotor.Utilities.Maps.GridMap<byte>(new Cyrotor.StaticString("BattleZone"), this.Width, this.Height, null);

        byte value = 0;
        for (int j = 0; j < this.Height; j++)
        {
            for (int k = 0; k < this.Width; k++)
            {
                value = 1;
                if (k == 0 && j % 2 == 1)
                {
                    value = 0;
                }
                WorldPosition absolutePosition = this.ConvertFromGridToWorldPosition(new WorldPosition(j, k));
                if (absolutePosition.IsValid == false)
                {
                    value = 0;
                }
                else
                {
                    this.availableWorldPositions.Add(absolutePosition);
                }
                this.availableTiles.SetValue(j, k, value);
            }
        }
    }
    #endregion
}
