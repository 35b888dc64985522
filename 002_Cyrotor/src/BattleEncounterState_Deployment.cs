/*
 * Deployment state. Begin has the encounter create its battle controller, subscribes to the
 * controller's deployment event and starts deployment. When a player controller exists, Begin also
 * posts the begin order and the deployment start order. The deployment handler sets contenders to
 * the targeting state and posts the deployment report. Run waits until no contender is still in
 * Deployment or ReadyForBattle and the controller's coroutine has stopped, then moves to
 * Deployment_WaitingForContenders. End unsubscribes.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;

[Diagnostics.Tag("Battle")]
public class BattleEncounterState_Deployment : BattleEncounterState
{
    /// <summary>
    /// Latched to true once every contender has left Deployment and ReadyForBattle. Later Runs then
    /// skip the scan and only wait for the coroutine.
    /// </summary>
    private bool contendersAreReady;

    public BattleEncounterState_Deployment(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // The controller must exist before the subscription and the StartDeployment call that
        // follow.
        this.BattleEncounter.CreateBattleController();
        this.BattleEncounter.BattleController.Deployment += this.BattleController_Deployment;
        this.BattleEncounter.BattleController.StartDeployment();

        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            // The encounter begins in the mode its contenders chose, which the battle panel follows.
            playerController.PostOrder(new OrderBeginEncounter(this.BattleEncounter.EncounterGUID, this.BattleEncounter.OrderCreateEncounter.Instant, this.BattleEncounter.EncounterMode));
            OrderEncounterDeploymentStart order = new OrderEncounterDeploymentStart(this.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
        }
    }

    public override void End(bool abort)
    {
        this.BattleEncounter.BattleController.Deployment -= this.BattleController_Deployment;
        base.End(abort);
    }

    public override void Run()
    {
        base.Run();
        if (!this.contendersAreReady)
        {
            bool allContendersAreReady = true;
            // The loop stops at the first contender still in Deployment or ReadyForBattle. Every
            // other state counts as ready.
            for (int battleContenderIndex = 0; allContendersAreReady && battleContenderIndex < this.BattleEncounter.BattleContenders.Count; battleContenderIndex++)
            {
                switch (this.BattleEncounter.BattleContenders[battleContenderIndex].ContenderState)
                {
                    case ContenderState.Deployment:
                    case ContenderState.ReadyForBattle:
                        allContendersAreReady = false;
                        break;
                }
            }

            this.contendersAreReady = allContendersAreReady;
        }

        // The state change also waits for the controller's coroutine, so a running deployment
        // coroutine is not cut off.
        if (this.contendersAreReady && !this.BattleEncounter.BattleController.CoroutineIsRunning)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Deployment_WaitingForContenders), new object[0]);
        }
    }

    private IEnumerator BattleController_Deployment(object sender, RoundReport report)
    {
        // Every contender is moved to TargetingPhaseInProgress before the deployment report is
        // posted.
        this.BattleEncounter.SetContendersState(ContenderState.TargetingPhaseInProgress);
        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            OrderEncounterDeploymentUpdate orderDeploymentUpdate = new OrderEncounterDeploymentUpdate(this.BattleEncounter.EncounterGUID, report);
            playerController.PostOrder(orderDeploymentUpdate);
        }

        yield break;
    }
}
