/*
 * Interaction outcome event with the fixed name EventInteractionFailed and no data beyond the
 * instigator GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventInteractionFailed : EventInteractionComplete
{
	public EventInteractionFailed(GameEntityGUID instigatorGUID) : base(EventInteractionFailed.Name, instigatorGUID)
	{
	}

	public new static StaticString Name = "EventInteractionFailed";
}
