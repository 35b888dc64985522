/*
 * Links a map position to the orb service so CurrentOrbCount is queried fresh on every read, and
 * carries one need score per major empire that OrbAIHelper fills on each run.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class OrbSpawnInfo : IWorldPositionable
{
    private IOrbService orbService;

    public OrbSpawnInfo(WorldPosition worldPosition, IOrbService orbService)
    {
        this.WorldPosition = worldPosition;
        this.orbService = orbService;
    }

    public HeuristicValue[] EmpireNeedModifier { get; set; }

    public float CurrentOrbCount
    {
        get
        {
            return this.orbService.GetOrbValueAtPosition(this.WorldPosition);
        }
    }

    #region IWorldPositionable
    public WorldPosition WorldPosition { get; private set; }
    #endregion
}
