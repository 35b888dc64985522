/*
 * Hero event with no extra data beyond the hero's GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventHeroRecovered : EventHeroBase
{
	public EventHeroRecovered(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, EventHeroRecovered.Name)
	{
	}

	public static new StaticString Name = "EventHeroRecovered";
}
