/*
 * Waits for every contender to be ReadyForBattle after deployment, with an optional deadline. When
 * a player controller exists, Begin reads the TimedEncounter lobby flag and the deployment timer,
 * computes the end time and posts it. Once all contenders are ready, Run moves to Terminate for
 * instant encounters or to Countdown otherwise. If the deadline passes first, Run posts a ready
 * order for each contender.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

[Diagnostics.Tag("Battle")]
public class BattleEncounterState_Deployment_WaitingForContenders : BattleEncounterState
{
    private bool useTimedEncounters;
    /// <summary>
    /// The value -1 marks no deadline. Both fields keep -1 when there is no player controller.
    /// </summary>
    private double deploymentDuration = -1.0;
    private double deploymentEndTime = -1.0;

    public BattleEncounterState_Deployment_WaitingForContenders(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            this.deploymentDuration = -1.0;
            ISessionService sessionService = Services.GetService<ISessionService>();
            Diagnostics.Assert(sessionService != null);
            this.useTimedEncounters = sessionService.Session.GetLobbyData<bool>("TimedEncounter", false);
            if (this.useTimedEncounters)
            {
                this.deploymentDuration = sessionService.Session.GetLobbyData<double>("EncounterDeploymentTimer", -1.0);
            }

            // Example: a 60 second timer at Game.Time 10 gives an end time of 70. A zero or
            // missing timer gives -1, so Run never forces readiness.
            this.deploymentEndTime = (this.deploymentDuration <= 0.0) ? -1.0 : (Game.Time + this.deploymentDuration);
            OrderSetEncounterDeployementEndTime setEncounterDeployementEndTimeOrder = new OrderSetEncounterDeployementEndTime(this.BattleEncounter.EncounterGUID, this.deploymentEndTime, this.deploymentDuration);
            playerController.PostOrder(setEncounterDeployementEndTimeOrder); 
        }
    }

    public override void Run()
    {
        base.Run();
        bool allContendersAreReady = true;
        for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
        {
            if (this.BattleEncounter.BattleContenders[i].ContenderState != ContenderState.ReadyForBattle)
            {
                allContendersAreReady = false;
                break;
            }
        }

        if (allContendersAreReady)
        {
			// Instant encounters skip the countdown and battle and go straight to Terminate.
			if(this.BattleEncounter.OrderCreateEncounter.Instant)
			{
				this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate), new object[0]);
			}
			else
			{
				this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Countdown), new object[] {});
			}
        }
        else
        {
            // The deadline is cleared before posting, so the forced ready orders go out only once.
            // The state change still waits until the contenders' states become ReadyForBattle.
            if (this.deploymentEndTime > 0.0 && this.deploymentEndTime <= Game.Time)
            {
                this.deploymentEndTime = -1.0;
                PlayerController playerController = this.BattleEncounter.PlayerController;
                if (playerController != null)
                {
                    for (int i = 0; i < this.BattleEncounter.BattleContenders.Count; i++)
                    {
                        OrderReadyForBattle orderReadyForBattle = new OrderReadyForBattle(this.BattleEncounter.EncounterGUID, this.BattleEncounter.BattleContenders[i].GUID);
                        playerController.PostOrder(orderReadyForBattle);
                    }
                }
            }
        }
    }
}
