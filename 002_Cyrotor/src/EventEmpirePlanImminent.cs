/*
 * Empire-scoped game event that carries a turn count alongside its name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpirePlanImminent : GameEvent
{
	public EventEmpirePlanImminent(Cyrotor.Unity.Game.Empire empire, int numberOfTurns) : base(empire, EventEmpirePlanImminent.Name, new object[0])
	{
		this.NumberOfTurns = numberOfTurns;
	}

	public static new StaticString Name = "EventEmpirePlanImminent";

	/// <summary>
	/// Unlike most payload properties here, this one has a public setter.
	/// </summary>
	public int NumberOfTurns { get; set; }
}
