using Cyrotor;

/// <summary>
/// Simple state to make the unit wait for a duration.
/// Living pawns are set to idle during this time.
/// </summary>
public class WorldBattleUnitState_Wait : WorldBattleUnitState
{
    /// <summary> The final orientation when exiting this state </summary>
    public WorldOrientation FinalOrientation
    {
        get;
        set;
    }

    /// <summary>
	/// Gets the duration.
    /// </summary>
    public float Duration
    {
        get;
        private set;
    }

    private double startTime;

    /// <summary>
    /// Creates the wait state for the battle unit.
    /// </summary>
    /// <param name="battleUnit">The battle unit.</param>
    public WorldBattleUnitState_Wait(WorldBattleUnit battleUnit)
        : base(battleUnit)
    {
    }

    /// <summary>
    /// Invoked to notify that this state is beginning.
    /// </summary>
    /// <param name="parameters">Parameters relatives to the initialization of the state.</param>
    public override void Begin(params object[] parameters)
    {
        // Base setup runs before the wait parameters are read, so the duration below is never
        // touched by the base class.
        base.Begin(parameters);
        Diagnostics.Assert(parameters.Length >= 1);

        // The first parameter must be a boxed float; a double or int would throw on this unboxing
        // cast.
        Duration = (float)parameters[0];

        // A zero or negative factor leaves the duration unscaled. A factor of 2 halves it, so a 3
        // second wait becomes 1.5 seconds.
        if (BattleUnit.SpeedScaleFactor > 0)
        {
            Duration /= BattleUnit.SpeedScaleFactor;
        }

        startTime = Game.Time;
        // New battle events are not checked while waiting, and pawns may be interrupted by what
        // comes next.
        BattleUnit.CheckNewBattleEvents = false;
        BattleUnit.PawnsCanBeInterrupted = true;

        // Enqueue the idle event to all living pawns
        for (int i = 0; i < BattleUnit.WorldPawns.Length; i++)
        {
            var pawn = BattleUnit.WorldPawns[i];
            // Dead pawns get no idle event.
            if (pawn.IsAlive)
            {
                WorldBattleEventPawnFlags worldBattleEvent = new WorldBattleEventPawnFlags(pawn, WorldPawnAnimatorConstraint.PawnFlags.Idle, 0);
                pawn.Enqueue(worldBattleEvent);
            }
        }
    }

    /// <summary>
    /// Invoked to notify that this state is ending.
    /// </summary>
    /// <param name="abort">Defines if the end of this state is a cleanup, thus the unit is going to be lost.</param>
    public override void End(bool abort)
    {
        base.End(abort);
    }

    /// <summary>
    /// Run the unit for this instant.
    /// </summary>
    public override void Run()
    {
        base.Run();

        var time = Game.Time;

        var delta = time - this.startTime;

        // Elapsed time is compared in double precision against the float duration; a duration of
        // zero or less exits on the first run.
        if (delta >= Duration)
        {
            // The change is posted rather than applied, so this state stays current until the unit
            // processes it.
            BattleUnit.PostStateChange(typeof(WorldBattleUnitState_Idle), new object[0]);
        }
    }
}
