/*
 * Pillage event sent when a pillage begins; its army and point of interest are kept by the base.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventPillageStarted : EventPillageUpdate
{
	public EventPillageStarted(Cyrotor.Unity.Game.Empire empire, Army instigator, PointOfInterest pointOfInterest) : base(empire, instigator, pointOfInterest, EventPillageStarted.Name)
	{
	}

	public static new StaticString Name = "EventPillageStarted";
}
