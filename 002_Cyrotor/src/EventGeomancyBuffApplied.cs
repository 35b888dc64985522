/*
 * Parameterless game event, scoped to one empire, raised under the name EventGeomancyBuffApplied.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGeomancyBuffApplied : GameEvent
{
	public EventGeomancyBuffApplied(Cyrotor.Unity.Game.Empire empire) : base(empire, EventGeomancyBuffApplied.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventGeomancyBuffApplied";
}
