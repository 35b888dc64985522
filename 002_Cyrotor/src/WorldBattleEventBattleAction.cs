/*
 * Handles a battle action update instruction for one unit. Execute runs once: it stamps the start
 * time, reports the action's state to the unit's contender when the database holds a user battle
 * action with that name, and asks the director for start and/or end visual effects. IsFinished
 * waits for that Execute and, when Duration is positive, also for Duration to elapse on Game.Time.
 * Duration starts at 0, in which case finishing needs only the single Execute call.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// This kind of event is used to handle battle action instruction
/// </summary>
public class WorldBattleEventBattleAction : WorldBattleEvent<WorldBattleUnit>
{
    /// <summary>
    /// Game.Time recorded by Execute; IsFinished subtracts it from the current time to measure the
    /// wait.
    /// </summary>
    private double startTime;

    public BattleActionUpdateInstruction BattleActionInstruction { get; private set; }
    public float Duration { get; private set; }
    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventBattleAction(WorldBattleUnit context, BattleActionUpdateInstruction battleActionUpdateInstruction, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleActionInstruction = battleActionUpdateInstruction;
        this.BattleDirector = battleDirector;
        this.Duration = 0;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }

            // A Duration of zero or less skips the timed wait. For example, a start at 10.0 with
            // Duration 2 keeps the event unfinished until Game.Time reaches 12.0.
            if (this.Duration > 0)
            {
                double currentTime = Game.Time;
                double elepsedTime = currentTime - this.startTime;
                if (elepsedTime < this.Duration)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public override void Execute()
    {
        this.NeedExecution = false;
        this.startTime = Game.Time;
        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);
        // The database is fetched with false and asserted, because TryGetValue below is called on
        // it directly.
        Diagnostics.Assert(database != null);

        BattleAction battleAction;
        // Only user battle actions are reported to the contender; an unknown name skips the
        // report, but the visual notifications below still run.
        if (database.TryGetValue(this.BattleActionInstruction.BattleActionName, out battleAction) && battleAction is BattleActionUser)
        {
            BattleAction.State state = this.BattleActionInstruction.BattleActionState;
            // A Finished state is reported to the contender as Available instead.
            if (state == BattleAction.State.Finished)
            {
                state = BattleAction.State.Available;
            }
            this.Context.EncounterUnit.Contender.ReportBattleAction(battleAction.Name, state);
        }

        // This check and the next one are independent, so an instruction that both begins and
        // finishes sends the start effect and then the end effect, with the unit as both source
        // and target.
        if (this.BattleActionInstruction.IsBeginning)
        {
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(this.Context, this.Context, Alteration.Events.BattleActionStart, this.BattleActionInstruction.BattleActionName, BattleActionInstruction);
        }

        if (this.BattleActionInstruction.BattleActionState == BattleAction.State.Finished)
        {
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(this.Context, this.Context, Alteration.Events.BattleActionEnd, this.BattleActionInstruction.BattleActionName, BattleActionInstruction);
        }
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += this.BattleActionInstruction.ToString();
        return result;
    }

    /// <summary>
    /// Queues, on each living pawn, an Invoke flag event followed by a wait for the Invoke
    /// animation state that clears that flag. It does nothing when the action is not a user action,
    /// when the director finds no encounter unit, or when the encounter unit's
    /// LastActiveBattleActions already lists this action name.
    /// </summary>
    private void ParseBattleActionUser(WorldBattleUnit worldBattleUnit, BattleActionUpdateInstruction battleActionUpdateInstruction, BattleAction battleAction)
    {
        if (!(battleAction is BattleActionUser))
        {
            return;
        }

        EncounterUnit encounterUnit = this.BattleDirector.GetEncounterUnit(battleActionUpdateInstruction);
        if (encounterUnit == null)
        {
            return;
        }

        // Becomes true on the first name match, which stops the search and skips the invoke
        // animation.
        bool isInvokingAnimationAlreadyPlayed = false;
        for (int i = 0; i < encounterUnit.LastActiveBattleActions.Count; i++)
        {
            if (encounterUnit.LastActiveBattleActions[i].BattleActionName == battleActionUpdateInstruction.BattleActionName)
            {
                isInvokingAnimationAlreadyPlayed = true;
                break;
            }
        }

        if (!isInvokingAnimationAlreadyPlayed)
        {
            for (int i = 0; i < worldBattleUnit.WorldPawns.Length; i++)
            {
                // Dead pawns get no events.
                if (worldBattleUnit.WorldPawns[i].IsAlive)
                {
                    WorldBattleEventPawnFlags pawnInvokeFlagsEvent = new WorldBattleEventPawnFlags(worldBattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Invoke);
                    worldBattleUnit.WorldPawns[i].Enqueue(pawnInvokeFlagsEvent);
                    // Enqueued right after the flag event on the same pawn; this wait removes the
                    // Invoke flag once it reports finished.
                    WorldBattleEventWaitForAnimationState waitForAnimationState = new WorldBattleEventWaitForAnimationState(worldBattleUnit.WorldPawns[i], WorldBattleEventWaitForAnimationState.StateNames.Invoke, WorldPawnAnimatorConstraint.PawnFlags.Invoke);
                    worldBattleUnit.WorldPawns[i].Enqueue(waitForAnimationState);
                }
            }
        }
    }
}
