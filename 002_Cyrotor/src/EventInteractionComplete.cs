/*
 * Abstract base for interaction outcome events, holding the instigator's GUID and letting
 * subclasses pick the event name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public abstract class EventInteractionComplete : Event
{
	public EventInteractionComplete(StaticString eventName, GameEntityGUID instigatorGUID) : base(eventName)
	{
		this.InstigatorGUID = instigatorGUID;
	}

	public GameEntityGUID InstigatorGUID { get; private set; }
}
