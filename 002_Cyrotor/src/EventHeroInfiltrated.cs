/*
 * Hero event with no extra data beyond the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroInfiltrated : EventHeroBase
{
	public EventHeroInfiltrated(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroInfiltrated.Name)
	{
	}

	public static new StaticString Name = "EventHeroInfiltrated";
}
