/*
 * Countdown before battle. Begin asks the player controller, when present, to prepare for battle.
 * Each Run scans the contenders and posts a move to the Battle state once all have finished
 * deployment.
 */
using Cyrotor.Unity.Game;

public class BattleEncounterState_Countdown : BattleEncounterState
{
    public BattleEncounterState_Countdown(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            OrderPrepareForBattle order = new OrderPrepareForBattle(this.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
        }
    }

    public override void Run()
    {
        base.Run();
        bool allContendersAreReady = true;
        // The first contender not in ReadyForBattle_DeploymentFinished stops the scan. With no
        // contenders, the change is posted straight away.
        for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
        {
            if (this.BattleEncounter.BattleContenders[i].ContenderState != ContenderState.ReadyForBattle_DeploymentFinished)
            {
                allContendersAreReady = false;
                break;
            }
        }

        if (allContendersAreReady)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Battle), new object[0]);
        }
    }
}
