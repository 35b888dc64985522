/*
 * Game event that keeps the GUID of a hero whose infiltration level progressed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventInfiltrationLevelProgress : GameEvent
{
	public EventInfiltrationLevelProgress(Cyrotor.Unity.Game.Empire empire, Unit hero) : base(empire, EventInfiltrationLevelProgress.Name, new object[0])
	{
		// hero must be non-null, since its GUID is read directly.
		this.HeroGUID = hero.GUID;
	}

	public static new StaticString Name = "EventInfiltrationLevelProgress";

	public GameEntityGUID HeroGUID { get; private set; }
}
