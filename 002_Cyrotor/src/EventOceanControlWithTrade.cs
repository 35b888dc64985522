/*
 * Parameterless game event, scoped to one empire, raised under the name
 * EventOceanControlWithTrade.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOceanControlWithTrade : GameEvent
{
	public EventOceanControlWithTrade(Cyrotor.Unity.Game.Empire empire) : base(empire, EventOceanControlWithTrade.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventOceanControlWithTrade";
}
