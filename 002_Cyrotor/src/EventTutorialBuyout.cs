/// <summary>
/// Tutorial game event carrying the name of the construction involved as a StaticString, set once
/// by the constructor.
/// </summary>
public class EventTutorialBuyout : Cyrotor.Unity.Event.GameEvent
{
	public Cyrotor.StaticString ConstructionName { get; private set; }
	public static Cyrotor.StaticString Name = "EventTutorialBuyout";

	public EventTutorialBuyout(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString constructionName)
		: base(empire, EventTutorialBuyout.Name, new object[0])
	{
		this.ConstructionName = constructionName;
	}
}
