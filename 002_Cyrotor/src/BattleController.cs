/*
 * Runs one battle as a coroutine, walking a BattleSimulation through the phases of a
 * BattleSequence and raising events at each step. StartBattle or StartDeployment stores the
 * coroutine, and each Update call runs it until it reports IsFinished, then clears it. Each phase
 * may start with a targeting pass, then applies its simulation modifiers, plays its rounds and
 * removes the modifiers again. After the last phase the simulation is ended and released, and
 * BattleEnd carries the final report. A retreat encounter skips the phases entirely, and Dispose
 * releases the simulation.
 */
#region Using Directives ;

using System;
using System.Collections;

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Action;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View.UserInterface.StaticLabel;
using UnityEngine;
using Random = Cyrotor.Utilities.Random;

#endregion

[Diagnostics.Tag("Battle")]
public class BattleController : IDisposable
{
    #region Delegates & Events

    /// <summary>
    /// The handlers that return IEnumerator hand back an enumerator that the battle coroutine
    /// yields, so a listener's sequence is stepped through the same coroutine.
    /// </summary>
    public delegate IEnumerator BattleDeploymentHandler(object sender, RoundReport report);
    public delegate void BattleEndHandler(object sender, BattleEndHandlerArgs args);
    public delegate void BattlePhaseHandler(object sender, BattlePhase currentBattlePhase);
    public delegate IEnumerator BattleRoundUpdateHandler(object sender, BattleRoundUpdateEventArgs args);
    public delegate IEnumerator BattleTargetingPhaseHandler(object sender, RoundReport report);

    public event BattleDeploymentHandler Deployment;
    public event BattleEndHandler BattleEnd;
    public event BattlePhaseHandler PhaseBegin;
    public event BattlePhaseHandler PhaseEnd;
    public event BattleRoundUpdateHandler RoundUpdate;
    public event BattleTargetingPhaseHandler TargetingPhaseUpdate;

    #endregion

    /// <summary>
    /// Seeded from the constructor's seed and passed into the BattleSimulation, which draws its
    /// random values from this instance.
    /// </summary>
    private Random random;
    private int seed;

    private IDatabase<SimulationDescriptor> simulationDescriptorDatabase; 

    /// <summary>
    /// Holds the pending coroutine, or null when there is none; Update sets it back to null once it
    /// finishes.
    /// </summary>
    private Cyrotor.Coroutine battleCoroutine;

    /// <summary>
    /// Throws on a null encounter or sequence. The SimulationDescriptor database and the game
    /// service must already be available, because the simulation is built in the current game's
    /// World.
    /// </summary>
    public BattleController(BattleEncounter encounter, BattleSequence battleSequence, int seed)
    {
        if (encounter == null)
        {
            throw new ArgumentNullException("encounter");
        }

        if (battleSequence == null)
        {
            throw new ArgumentNullException("battleSequence");
        }

        this.seed = seed;
        this.random = new Random(this.seed);
        
        this.Encounter = encounter;
        this.BattleSequence = battleSequence;

        this.simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Diagnostics.Assert(this.simulationDescriptorDatabase != null);

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null, "gameService != null");
        Game game = gameService.Game as Game;
        Diagnostics.Assert(game != null);

        Diagnostics.Assert(encounter.BattleContenders != null, "encounter.BattleContenders != null");
        this.BattleSimulation = new BattleSimulation(game.World, this.Encounter, this.random);
    }

    /// <summary>
    /// Calls Dispose(false), which only drops references and does not dispose the simulation.
    /// </summary>
    ~BattleController()
    {
        this.Dispose(false);
    }

    #region IDisposable implementation

    public void Dispose()
    {
        this.Dispose(true);
    }

    #endregion

    #region Properties

    public BattleSequence BattleSequence { get; private set; }

    public BattleSimulation BattleSimulation { get; private set; }

    public bool CoroutineIsRunning { get { return this.battleCoroutine != null; } }

    /// <summary>
    /// Set to true by OnBeginBattle and to false by OnEndBattle; the setter is also public.
    /// </summary>
    public bool IsBattleRunning { get; set; }

    private BattleEncounter Encounter { get; set; }

    #endregion

    #region Public methods

    /// <summary>
    /// Starts the simulation first, then stores a retreat or battle coroutine. Any coroutine still
    /// pending is replaced without being finished.
    /// </summary>
    public void StartBattle()
    {
        this.BattleSimulation.StartBattle();

        if (this.Encounter.Retreat)
        {
            this.battleCoroutine = new UnityCoroutine(this.RunRetreat());
        }
        else
        {
            this.battleCoroutine = new UnityCoroutine(this.RunBattle());
        }
    }

    /// <summary>
    /// Only produces and publishes a deployment report; it does not start the battle itself.
    /// </summary>
    public void StartDeployment()
    {
        this.battleCoroutine = new UnityCoroutine(this.RunDeployment());
    } 

    /// <summary>
    /// Nothing in the battle advances unless this is called repeatedly; the coroutine is dropped as
    /// soon as IsFinished is true after a Run.
    /// </summary>
    public void Update()
    {
        if (this.battleCoroutine != null)
        {
            this.battleCoroutine.Run();
            if (this.battleCoroutine.IsFinished)
            {
                this.battleCoroutine = null;
            }
        }
    }

    #endregion

    #region Private & protected methods

    /// <summary>
    /// With disposing true the simulation is disposed first; both paths then null all references,
    /// so a later start would fail the "must be loaded" asserts.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.BattleSimulation != null)
            {
                this.BattleSimulation.Dispose();
                this.BattleSimulation = null;
            }
        }

        this.BattleSequence = null;
        this.BattleSimulation = null;
        this.Encounter = null;
    }
    private void OnBeginBattle()
    {
        this.IsBattleRunning = true;
    }

    /// <summary>
    /// Modifier names that are not found in the database are skipped silently. They are applied
    /// before PhaseBegin fires, so listeners see the modified simulation.
    /// </summary>
    private void OnBeginPhase(BattlePhase phase)
    {
        if (phase.Simulation != null && phase.Simulation.Modifiers != null)
        {
            SimulationDescriptor simulationDescriptor;
            foreach (string replayModifier in phase.Simulation.Modifiers)
            {
                if (simulationDescriptorDatabase.TryGetValue(replayModifier, out simulationDescriptor))
                {
                    this.BattleSimulation.ApplyDescriptor(simulationDescriptor);
                }
            }
        }

        if (this.PhaseBegin != null)
        {
            this.PhaseBegin(this, phase);
        }
    }

    private void OnEndBattle(RoundReport report)
    {
        this.IsBattleRunning = false;

        if (this.BattleEnd != null)
        {
            this.BattleEnd(this, new BattleEndHandlerArgs(report));
        }
    }

    /// <summary>
    /// With no subscriber the enumerator ends at once without yielding anything.
    /// </summary>
    private IEnumerator OnTargetingPhase(RoundReport report)
    {
        if (this.TargetingPhaseUpdate != null)
        {
            yield return this.TargetingPhaseUpdate(this, report);
        }
    }

    private IEnumerator OnDeployment(RoundReport report)
    {
        if (this.Deployment != null)
        {
            yield return this.Deployment(this, report);
        }
    }

    /// <summary>
    /// Removes every listed modifier by name, including names that OnBeginPhase could not find in
    /// the database.
    /// </summary>
    private void OnEndPhase(BattlePhase phase)
    {
        if (phase.Simulation != null && phase.Simulation.Modifiers != null)
        {
            foreach (string replayModifier in phase.Simulation.Modifiers)
            {
                this.BattleSimulation.RemoveDescriptor(replayModifier);
            }
        }

        if (this.PhaseEnd != null)
        {
            this.PhaseEnd(this, phase);
        }
    }

    private IEnumerator OnRoundUpdate(BattlePhase phase, RoundReport report)
    {
        if (this.RoundUpdate != null)
        {
            yield return this.RoundUpdate(this, new BattleRoundUpdateEventArgs(phase, report));
        }
    }

    /// <summary>
    /// All phases and rounds run inside this one coroutine, and each report is yielded to listeners
    /// before the battle moves on.
    /// </summary>
    private IEnumerator RunBattle()
    {
        #region Check : Is battle loaded

        Diagnostics.Assert(this.BattleSequence != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.BattleSimulation != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.Encounter != null, "BattleManager must be loaded.");

        #endregion
        #region Init

        BattlePhase[] battlePhases = this.BattleSequence.BattlePhases;

        OnBeginBattle();

        #endregion

        bool targetingPhase = !GameManager.Preferences.EnableSkipBattleTargetingPhases;
        if (battlePhases != null)
        {
            for (int phaseIndex = 0; phaseIndex < battlePhases.Length; phaseIndex++)
            {
                BattlePhase currentBattlePhase = battlePhases[phaseIndex];
                // A null phase is skipped entirely, with no targeting pass and no begin or end
                // events.
                if (currentBattlePhase == null)
                {
                    continue;
                }

                // The preference is read again for every phase, so a change made during the battle
                // takes effect from the next phase.
                targetingPhase = !GameManager.Preferences.EnableSkipBattleTargetingPhases;

                RoundReport report;

                #region Targeting

                // A targeting pass runs only when it is enabled and the battle is not already
                // finished. RoundIndex -1 marks the report as not belonging to any round.
                if (targetingPhase && !this.BattleSimulation.IsBattleFinished())
                {
                    report = this.BattleSimulation.DoTargetingPhase();
                    report.PhaseIndex = phaseIndex;
                    report.RoundIndex = -1;
                    yield return this.OnTargetingPhase(report);
                }

                #endregion

                #region Battle phase

                this.OnBeginPhase(currentBattlePhase);

                // A phase without a Simulation plays no rounds but still raises its begin and end
                // events.
                if (currentBattlePhase.Simulation != null)
                {
                    int numberOfRounds = currentBattlePhase.NumberOfRounds;

                    #region Battle rounds

                    for (int roundIndex = 0; roundIndex < numberOfRounds; roundIndex++)
                    {
                        // The contenders' state is set even for rounds that are skipped because
                        // the battle has finished. The phase still ends afterwards, so its
                        // modifiers are removed.
                        this.Encounter.SetContendersState(ContenderState.RoundInProgress);

                        if (this.BattleSimulation.IsBattleFinished())
                        {
                            continue;
                        }

                        // The flag is false only for round 0 when a targeting pass ran in this
                        // phase. For example, with targeting on, round 0 gets false and round 1
                        // gets true; with targeting off, every round gets true.
                        bool manageRoundInit = !targetingPhase || roundIndex > 0;
                        report = this.BattleSimulation.DoRound(null, manageRoundInit);
                        report.PhaseIndex = phaseIndex;
                        report.RoundIndex = roundIndex;
                        
                        yield return this.OnRoundUpdate(currentBattlePhase, report);
                    }

                    #endregion
                }

                this.OnEndPhase(currentBattlePhase);

                #endregion
            }
        }

        // Battle is over
        this.BattleSimulation.EndBattle();

        // This is reached even when there are no phases. PhaseIndex and RoundIndex set to -1 mark
        // the final report as lying outside any phase or round.
        RoundReport endBattleReport = this.BattleSimulation.ReleaseBattle(null);
        endBattleReport.PhaseIndex = -1;
        endBattleReport.RoundIndex = -1;
        this.OnEndBattle(endBattleReport);
    }

    private IEnumerator RunDeployment()
    {
        #region Check : Is battle loaded

        Diagnostics.Assert(this.BattleSequence != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.BattleSimulation != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.Encounter != null, "BattleManager must be loaded.");

        #endregion

        // The deployment report lies outside any phase or round, hence both indices are -1.
        var deploymentReport = this.BattleSimulation.DoDeployment();
        deploymentReport.PhaseIndex = -1;
        deploymentReport.RoundIndex = -1;

        yield return this.OnDeployment(deploymentReport);
    }

    /// <summary>
    /// A retreat raises no phase or round events. The retreat report is passed into ReleaseBattle,
    /// and the whole body runs before the yield break ends the coroutine.
    /// </summary>
    private IEnumerator RunRetreat()
    {
        #region Check : Is battle loaded

        Diagnostics.Assert(this.BattleSequence != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.BattleSimulation != null, "BattleManager must be loaded.");
        Diagnostics.Assert(this.Encounter != null, "BattleManager must be loaded.");

        #endregion

        this.OnBeginBattle();

        RoundReport report = this.BattleSimulation.DoRetreat();

        // Battle is over
        this.BattleSimulation.EndBattle();

        RoundReport endBattleReport = this.BattleSimulation.ReleaseBattle(report);
        endBattleReport.PhaseIndex = -1;
        endBattleReport.RoundIndex = -1;
        this.OnEndBattle(endBattleReport);

        yield break;
    }

    #endregion
}
