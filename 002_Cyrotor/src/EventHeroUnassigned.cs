/*
 * Hero event with no extra data beyond the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroUnassigned : EventHeroBase
{
	public EventHeroUnassigned(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroUnassigned.Name)
	{
	}

	public static new StaticString Name = "EventHeroUnassigned";
}
