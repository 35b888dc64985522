/*
 * Game event reporting that a fortress facility and its point of interest were revealed to an
 * empire, with an optional silent flag.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFacilityRevealed : GameEvent
{
	/// <summary>
	/// silent defaults to false, so callers that omit it get a non-silent event; fortress and point
	/// of interest are stored without null checks.
	/// </summary>
	public EventFacilityRevealed(Cyrotor.Unity.Game.Empire empire, Fortress fortress, PointOfInterest pointOfInterest, bool silent = false) : base(empire, EventFacilityRevealed.Name, new object[0])
	{
		this.Fortress = fortress;
		this.PointOfInterest = pointOfInterest;
		this.Silent = silent;
	}

	public static new StaticString Name = "EventFacilityRevealed";

	public Fortress Fortress { get; private set; }

	public PointOfInterest PointOfInterest { get; private set; }

	public bool Silent { get; private set; }
}
