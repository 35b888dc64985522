/*
 * Parameterless game event, scoped to one empire, raised under the name EventPillarUnused.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPillarUnused : GameEvent
{
	public EventPillarUnused(Cyrotor.Unity.Game.Empire empire) : base(empire, EventPillarUnused.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventPillarUnused";
}
