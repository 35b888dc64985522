/*
 * Prerequisite that ignores the object being checked and passes or fails on the session's boolean
 * lobby entry GlobalEvent. The context overload just forwards to the simulation-object overload.
 */
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Session;

public class GlobalEventPrerequisite : Prerequisite
{
    public override bool Check(InterpreterContext context)
    {
        return this.Check(context.SimulationObject);
    }
    public override bool Check(Cyrotor.Unity.Simulation.SimulationObject simulationObject)
    {
        ISessionService sessionService = Services.GetService<ISessionService>();
        Cyrotor.Diagnostics.Assert(sessionService != null);
        return sessionService.Session.GetLobbyData<bool>("GlobalEvent", true);
    }
}
