/*
 * Parameterless game event, scoped to one empire, raised under the name EventFortressesAllOwned.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFortressesAllOwned : GameEvent
{
	public EventFortressesAllOwned(Cyrotor.Unity.Game.Empire empire) : base(empire, EventFortressesAllOwned.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventFortressesAllOwned";
}
