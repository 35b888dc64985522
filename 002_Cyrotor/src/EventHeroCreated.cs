/*
 * Hero event with no extra data; only the hero's GUID is kept.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroCreated : EventHeroBase
{
	public EventHeroCreated(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroCreated.Name)
	{
	}

	public static new StaticString Name = "EventHeroCreated";
}
