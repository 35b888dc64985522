using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Pillage event for the empire on the receiving side of a pillage, with no extra data.
/// </summary>
public class EventPillageSuffered : EventPillageUpdate
{
	public EventPillageSuffered(Cyrotor.Unity.Game.Empire empire, Army instigator, PointOfInterest pointOfInterest) : base(empire, instigator, pointOfInterest, EventPillageSuffered.Name)
	{
	}

	public static new StaticString Name = "EventPillageSuffered";
}
