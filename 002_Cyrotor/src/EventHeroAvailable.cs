/*
 * Hero event with no extra data; the base keeps the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroAvailable : EventHeroBase
{
	public EventHeroAvailable(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroAvailable.Name)
	{
	}

	public static new StaticString Name = "EventHeroAvailable";
}
