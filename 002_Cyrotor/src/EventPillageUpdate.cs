/*
 * Base for pillage events, keeping the pillaging army and the point of interest involved under a
 * name chosen by the subclass.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPillageUpdate : GameEvent
{
	/// <summary>
	/// title is forwarded as the event name, which is how each subclass gets its own name.
	/// </summary>
	public EventPillageUpdate(Cyrotor.Unity.Game.Empire empire, Army instigator, PointOfInterest pointOfInterest, StaticString title) : base(empire, title, new object[0])
	{
		this.Instigator = instigator;
		this.PointOfInterest = pointOfInterest;
	}

	public Army Instigator { get; private set; }

	public PointOfInterest PointOfInterest { get; private set; }
}
