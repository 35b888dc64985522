/*
 * Hero event with no extra data; only the GUID is kept.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroInjured : EventHeroBase
{
	public EventHeroInjured(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroInjured.Name)
	{
	}

	public static new StaticString Name = "EventHeroInjured";
}
