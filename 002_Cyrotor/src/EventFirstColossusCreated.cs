/*
 * Game event for an empire's first colossus, identified by the unit's name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFirstColossusCreated : GameEvent
{
	public EventFirstColossusCreated(Cyrotor.Unity.Game.Empire empire, StaticString unitName) : base(empire, EventFirstColossusCreated.Name, new object[0])
	{
		this.UnitName = unitName;
	}

	public static new StaticString Name = "EventFirstColossusCreated";

	/// <summary>
	/// Holds the unit's name as a StaticString, not a reference to the unit itself.
	/// </summary>
	public StaticString UnitName { get; private set; }
}
