/// <summary>
/// Tutorial game event carrying the starting and destination worker types; both parameters default
/// to null, so a call with only the empire leaves both properties null.
/// </summary>
public class EventTutorialWorkerDragged : Cyrotor.Unity.Event.GameEvent
{
	public Cyrotor.StaticString StartingWorkerType { get; private set; }
	public Cyrotor.StaticString DestinationWorkerType { get; private set; }
	public static Cyrotor.StaticString Name = "EventTutorialWorkerDragged";

	public EventTutorialWorkerDragged(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString startingWorkerType = null, Cyrotor.StaticString destinationWorkerType = null)
		: base(empire, EventTutorialWorkerDragged.Name, new object[0])
	{
		this.StartingWorkerType = startingWorkerType;
		this.DestinationWorkerType = destinationWorkerType;
	}
}
