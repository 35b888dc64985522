/*
 * Parameterless game event, scoped to one empire, raised under the name
 * EventMadFairiesJourneyFinished.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMadFairiesJourneyFinished : GameEvent
{
	public EventMadFairiesJourneyFinished(Cyrotor.Unity.Game.Empire empire) : base(empire, EventMadFairiesJourneyFinished.Name, new object[0])
	{
	}

	public static new StaticString Name = "EventMadFairiesJourneyFinished";
}
