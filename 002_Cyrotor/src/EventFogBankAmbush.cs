/*
 * Defines an empire-scoped game event named EventFogBankAmbush that carries no data beyond its
 * empire.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFogBankAmbush : GameEvent
{
	public EventFogBankAmbush(Cyrotor.Unity.Game.Empire empire) : base(empire, EventFogBankAmbush.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventFogBankAmbush";

	public new EventFogBankAmbush EventArgs { get; private set; }
}
