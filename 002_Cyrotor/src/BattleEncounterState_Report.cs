/*
 * Report state. Begin sets an end time a short delay after the current game time and posts the
 * report order. Run moves to Terminate once that time is reached.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

public class BattleEncounterState_Report : BattleEncounterState
{
    private double reportEndTime;

    public BattleEncounterState_Report(BattleEncounter battleEncounter) : base(battleEncounter)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.reportEndTime = Game.Time;
        // The base delay is 5 seconds, or zero for simulated encounters. A positive lobby speed
        // scale divides it, so a factor of 2 gives 2.5 seconds. A zero or negative factor leaves
        // the delay unscaled.
        double duration = 5.0;

        if (this.BattleEncounter.OrderCreateEncounter.Simulated)
            duration = 0;

        ISessionService sessionService = Services.GetService<ISessionService>();
        Cyrotor.Diagnostics.Assert(sessionService != null);
        float value = sessionService.Session.GetLobbyData<float>("EncounterSpeedScaleFactor", 1f);


        if (value > 0f)
        {
            duration /= value;
        }
        this.reportEndTime += duration;
        PlayerController playerController = this.BattleEncounter.PlayerController;
        if (playerController != null)
        {
            OrderReportEncounter order = new OrderReportEncounter(this.BattleEncounter.EncounterGUID);
            playerController.PostOrder(order);
        }
    }

    public override void Run()
    {
        base.Run();
        double remainingTime = this.reportEndTime - Game.Time;
        if (remainingTime <= 0.0)
        {
            this.BattleEncounter.PostStateChange(typeof(BattleEncounterState_Terminate), new object[0]);
        }
    }
}
