/*
 * Runs the fight itself. Begin subscribes to the battle controller's round, end and targeting
 * events, then starts the battle. Each round and targeting handler posts an order carrying the
 * report and a deadline, then yields until every contender reaches the matching ready state. When
 * the battle ends, the handler posts a final round update, unsubscribes and asks the encounter to
 * move to the Report state. End releases the controller.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

public class BattleEncounterState_Battle : BattleEncounterState
{
    /// <summary>
    /// Re-read from lobby data at the start of each targeting phase, so only the latest value is
    /// kept.
    /// </summary>
    private bool useTimedEncounters;
    /// <summary>
    /// Game time at which the current round ends. It is set by each round update and reused by the
    /// final update posted when the battle ends.
    /// </summary>
    private double currentRoundEndTime;

    public BattleEncounterState_Battle(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // Handlers are attached before StartBattle, so any event raised during the start already
        // reaches this state.
        this.BattleEncounter.BattleController.RoundUpdate += this.BattleController_RoundUpdate;
        this.BattleEncounter.BattleController.BattleEnd += this.BattleController_BattleEnd;
        this.BattleEncounter.BattleController.TargetingPhaseUpdate += this.BattleController_TargetingPhaseUpdate;
        this.BattleEncounter.BattleController.StartBattle();
    }

    public override void End(bool abort)
    {
        this.BattleEncounter.ReleaseBattleController();
        base.End(abort);
    }

    protected override void Dispose(bool disposing)
    {
        // Unsubscribing is skipped when the encounter has no controller left.
        if (this.BattleEncounter.BattleController != null)
        {
            this.BattleEncounter.BattleController.RoundUpdate -= this.BattleController_RoundUpdate;
            this.BattleEncounter.BattleController.BattleEnd -= this.BattleController_BattleEnd;
            this.BattleEncounter.BattleController.TargetingPhaseUpdate -= this.BattleController_TargetingPhaseUpdate;
        }
        base.Dispose(disposing);
    }

    private void AskForNewStrategy(PlayerController playerController, GameEntityGUID encounterGUID, GameEntityGUID contenderGUID, StaticString strategy)
    {
        OrderChangeStrategy order = new OrderChangeStrategy(encounterGUID, contenderGUID, strategy);
        playerController.PostOrder(order);
    }

    /// <summary>
    /// Picks the contender by position: true uses contender 0 and false uses contender 1, so at
    /// least two contenders are needed.
    /// </summary>
    private void AskForNewStrategy(PlayerController playerController, StaticString strategy, bool currentPlayer)
    {
        if (currentPlayer)
        {
            this.AskForNewStrategy(playerController, this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[0].GUID, strategy);
            return;
        }
        this.AskForNewStrategy(playerController, this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[1].GUID, strategy);
    }

    private void BattleController_BattleEnd(object sender, BattleEndHandlerArgs args)
    {
        // The final update reuses the end time of the last round and passes true as the last
        // argument, where round updates pass false.
        OrderEncounterRoundUpdate order = new OrderEncounterRoundUpdate(this.BattleEncounter.EncounterGUID, args.Report, this.currentRoundEndTime, true);
        this.BattleEncounter.PlayerController.PostOrder(order);
        // Detaching here keeps later controller events from reaching this state while the Report
        // state takes over.
        this.BattleEncounter.BattleController.RoundUpdate -= this.BattleController_RoundUpdate;
        this.BattleEncounter.BattleController.BattleEnd -= this.BattleController_BattleEnd;
        this.BattleEncounter.BattleController.TargetingPhaseUpdate -= this.BattleController_TargetingPhaseUpdate;
        BattleController battleController = sender as BattleController;
        if (battleController == null)
        {
            battleController = this.BattleEncounter.BattleController;
        }

        this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Report), new object[0]);
    }

    private IEnumerator BattleController_RoundUpdate(object sender, BattleRoundUpdateEventArgs args)
    {
        // Example: Game.Time 100 and a phase round duration of 3 give a round end time of 103.
        this.currentRoundEndTime = Game.Time;
        this.currentRoundEndTime += args.Currentbattlephase.RoundDuration;
        OrderEncounterRoundUpdate orderEncounter = new OrderEncounterRoundUpdate(this.BattleEncounter.EncounterGUID, args.Report, this.currentRoundEndTime, false);
        this.BattleEncounter.PlayerController.PostOrder(orderEncounter);
        bool ready = false;
        // Checks every contender on each pass and yields null while any is not ReadyForNextRound.
        // An empty contender list ends the loop at once.
        while (!ready)
        {
            ready = true;
            for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
            {
                if (this.BattleEncounter.BattleContenders[index].ContenderState != ContenderState.ReadyForNextRound)
                {
                    ready = false;
                }
            }
            if (!ready)
            {
                yield return null;
            }
        }
        // Posted only after all contenders are ready for the next round.
        OrderEncounterRoundEnd orderEncounterRoundEnd = new OrderEncounterRoundEnd(this.BattleEncounter.EncounterGUID);
        this.BattleEncounter.PlayerController.PostOrder(orderEncounterRoundEnd);
        yield break;
    }

    private IEnumerator BattleController_TargetingPhaseUpdate(object sender, RoundReport report)
    {
        // A value of -1 means the phase has no time limit.
        double phaseDuration = -1.0;
        ISessionService sessionService = Services.GetService<ISessionService>();
        Diagnostics.Assert(sessionService != null);
        this.useTimedEncounters = sessionService.Session.GetLobbyData<bool>("TimedEncounter", false);
        if (this.useTimedEncounters)
        {
            phaseDuration = sessionService.Session.GetLobbyData<double>("EncounterTargetingTimer", -1.0);
        }

        // Step-by-step battle overrides any lobby timer, so the phase waits on the contenders
        // alone.
        if (GameManager.Preferences.EnableStepByStepBattle)
        {
            phaseDuration = -1.0;
            Diagnostics.Log("Press space key to continue to the next round.");
        }

        // Example: a 30 second timer at Game.Time 200 gives an end time of 230. A zero or negative
        // duration gives -1, which disables the timeout below.
        double targetingPhaseEndTime = (phaseDuration <= 0.0) ? -1.0 : (Game.Time + phaseDuration);
        OrderEncounterTargetingPhaseUpdate orderTargetingPhaseStart = new OrderEncounterTargetingPhaseUpdate(this.BattleEncounter.EncounterGUID, targetingPhaseEndTime, phaseDuration, report);
        this.BattleEncounter.PlayerController.PostOrder(orderTargetingPhaseStart);
        bool ready = false;
        while (!ready)
        {
            ready = true;
            for (int index = 0; index < this.BattleEncounter.BattleContenders.Count; index++)
            {
                if (this.BattleEncounter.BattleContenders[index].ContenderState != ContenderState.ReadyForNextPhase)
                {
                    ready = false;
                }
            }
            if (!ready)
            {
                // When time runs out, the end time is set to -1 so the forced ready orders are
                // posted only once, one OrderReadyForNextPhase per contender. The loop still waits
                // for the contenders' states to change.
                if (targetingPhaseEndTime >= 0.0)
                {
                    double remainingTime = targetingPhaseEndTime - Game.Time;
                    if (remainingTime <= 0.0)
                    {
                        targetingPhaseEndTime = -1.0;
                        for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
                        {
                            OrderReadyForNextPhase order = new OrderReadyForNextPhase(this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[i].GUID);
                            this.BattleEncounter.PlayerController.PostOrder(order);
                        }
                    }
                }
                yield return null;
            }
        }
        yield break;
    }
}
