/// <summary>
/// Game event carrying the ConstructibleElement of a technology and a Silent flag, both fixed at
/// construction and exposed through read-only properties.
/// </summary>
public class EventTechnologyEnded : Cyrotor.Unity.Event.GameEvent
{
	public ConstructibleElement ConstructibleElement { get; private set; }
	public bool Silent { get; private set; }
	public static Cyrotor.StaticString Name = "EventTechnologyEnded";

	public EventTechnologyEnded(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement, bool silent)
		: base(empire, EventTechnologyEnded.Name, new object[0])
	{
		this.ConstructibleElement = constructibleElement;
		this.Silent = silent;
	}
}
