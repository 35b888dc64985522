/*
 * Plain data holder that pairs an army's GUID with a list of unit GUIDs, a list of unit
 * deployments and a deployment area.
 */
using System.Collections.Generic;

public class Actor
{
    public GameEntityGUID ArmyGuid { get; set; }

    public List<GameEntityGUID> DeployableUnits { get; set; }

    public List<UnitDeployment> DeployedUnits { get; set; }

    public DeploymentArea DeploymentArea { get; set; }
}
