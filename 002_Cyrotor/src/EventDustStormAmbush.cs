/*
 * Defines an empire-scoped game event named EventDustStormAmbush that carries no data beyond the
 * empire it is raised for.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDustStormAmbush : GameEvent
{
	public EventDustStormAmbush(Cyrotor.Unity.Game.Empire empire) : base(empire, EventDustStormAmbush.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventDustStormAmbush";

	public new EventDustStormAmbush EventArgs { get; private set; }
}
