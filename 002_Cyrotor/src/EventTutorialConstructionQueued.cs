/// <summary>
/// Tutorial game event carrying the name of the queued construction as a StaticString, which is set
/// once by the constructor.
/// </summary>
public class EventTutorialConstructionQueued : Cyrotor.Unity.Event.GameEvent
{
	public Cyrotor.StaticString ConstructionName { get; private set; }
	public static Cyrotor.StaticString Name = "EventTutorialConstructionQueued";

	public EventTutorialConstructionQueued(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString constructionName)
		: base(empire, EventTutorialConstructionQueued.Name, new object[0])
	{
		this.ConstructionName = constructionName;
	}
}
