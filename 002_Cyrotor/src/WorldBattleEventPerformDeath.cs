using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// This kind of event is called at the end of a fight, when the unit is dead.
/// It's inside a event bits so that every death trigger animation ans special params
/// at the same time.
/// </summary>
public class WorldBattleEventPerformDeath : WorldBattleEvent<WorldBattleUnit>
{
    public Unit KillerUnit { get; private set; }

    public WorldBattleEventPerformDeath(WorldBattleUnit context, Unit killerUnit = null)
        : base(context)
    {
        this.KillerUnit = killerUnit;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// The killer may be null when no killer unit was given.
    /// </summary>
    public override void Execute()
    {
        this.NeedExecution = false;
        this.Context.PerformDeath(this.KillerUnit);
    }
}
