/*
 * Parameterless game event, scoped to one empire, raised under the name EventEmpirePeaceRestored.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpirePeaceRestored : GameEvent
{
	public EventEmpirePeaceRestored(Cyrotor.Unity.Game.Empire empire) : base(empire, EventEmpirePeaceRestored.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventEmpirePeaceRestored";
}
