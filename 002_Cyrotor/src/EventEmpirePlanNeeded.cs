/*
 * Parameterless game event, scoped to one empire, raised under the name EventEmpirePlanNeeded.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpirePlanNeeded : GameEvent
{
	public EventEmpirePlanNeeded(Cyrotor.Unity.Game.Empire empire) : base(empire, EventEmpirePlanNeeded.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventEmpirePlanNeeded";
}
