/*
 * Game event reporting a count of shifting units for an empire, plus a flag marking the event as
 * silent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventForceShift : GameEvent
{
	public EventForceShift(Cyrotor.Unity.Game.Empire empire, int shiftingUnitCount, bool silent) : base(empire, EventForceShift.Name, new object[0])
	{
		this.ShiftingUnitCount = shiftingUnitCount;
		this.Silent = silent;
	}

	public static new StaticString Name = "EventForceShift";

	/// <summary>
	/// Publicly settable, so the count can be changed after construction.
	/// </summary>
	public int ShiftingUnitCount { get; set; }

	public bool Silent { get; private set; }
}
