/*
 * Plain data holder for one battle participant: its army, the units it can field and those
 * deployed by default, its deployment area, side, and world position and orientation.
 */
using System.Collections.Generic;

public class BattleActor
{
    public Army Army { get; set; }

    public List<GameEntityGUID> AvailableUnits { get; set; }

    public List<UnitDeployment> DefaultDeployedUnits { get; set; }

    public DeploymentArea DeploymentArea { get; set; }

    public int Side { get; set; }

    public WorldOrientation WorldOrientation { get; set; }

    public WorldPosition WorldPosition { get; set; }
}
