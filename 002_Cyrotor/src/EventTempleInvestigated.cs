/// <summary>
/// Game event that identifies the instigator and the investigated point of interest by GUID only,
/// not by object reference, with both set once in the constructor.
/// </summary>
public class EventTempleInvestigated : Cyrotor.Unity.Event.GameEvent
{
	public GameEntityGUID InstigatorGUID { get; private set; }
	public GameEntityGUID PointOfInterestGUID { get; private set; }
	public static Cyrotor.StaticString Name = "EventTempleInvestigated";

	public EventTempleInvestigated(Cyrotor.Unity.Game.Empire empire, GameEntityGUID instigatorGUID, GameEntityGUID pointOfInterestGUID)
		: base(empire, EventTempleInvestigated.Name, new object[0])
	{
		this.InstigatorGUID = instigatorGUID;
		this.PointOfInterestGUID = pointOfInterestGUID;
	}
}
