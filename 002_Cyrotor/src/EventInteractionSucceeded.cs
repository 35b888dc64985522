/*
 * Interaction outcome event carrying the dropped items, with its name supplied by the caller.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventInteractionSucceeded : EventInteractionComplete
{
	/// <summary>
	/// The name is passed in rather than fixed to Name, so this type can be raised under more than
	/// one event name.
	/// </summary>
	public EventInteractionSucceeded(GameEntityGUID instigatorGUID, IDroppable[] droppables, StaticString name) : base(name, instigatorGUID)
	{
		this.Droppables = droppables;
	}

	public new static StaticString Name = "EventInteractionSucceeded";

	public static StaticString DustEclipseOverride = "EventDustDepositsFound";

	public IDroppable[] Droppables { get; private set; }
}
