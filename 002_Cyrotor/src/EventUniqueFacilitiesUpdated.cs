/// <summary>
/// Game event carrying one PointOfInterest as the facility concerned, alongside the empire and the
/// static name.
/// </summary>
public class EventUniqueFacilitiesUpdated : Cyrotor.Unity.Event.GameEvent
{
	public PointOfInterest Facility { get; private set; }
	public static Cyrotor.StaticString Name = "EventUniqueFacilitiesUpdated";

	public EventUniqueFacilitiesUpdated(Cyrotor.Unity.Game.Empire empire, PointOfInterest facility)
		: base(empire, EventUniqueFacilitiesUpdated.Name, new object[0])
	{
		this.Facility = facility;
	}
}
