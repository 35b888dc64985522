/*
 * Hero event with no extra data beyond the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroExfiltrated : EventHeroBase
{
	public EventHeroExfiltrated(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroExfiltrated.Name)
	{
	}

	public static new StaticString Name = "EventHeroExfiltrated";
}
