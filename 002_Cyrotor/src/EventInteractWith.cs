/*
 * Game event for one entity interacting with another under a quest marker and an interaction name.
 * For naval-talk interactions, the constructor may replace Target with the point of interest of
 * the fortress at the target's position.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventInteractWith : GameEvent
{
	public EventInteractWith(Empire empire, IGameEntity instigator, IGameEntity target, QuestMarker questMarker, string interactionName) : base(empire, EventInteractWith.Name, new object[0])
	{
		this.Instigator = instigator;
		this.Target = target;
		this.QuestMarker = questMarker;
		this.InteractionName = interactionName;
		// Only this interaction name triggers the lookup; for all others Target stays as passed
		// in.
		if (this.InteractionName == QuestBehaviourTreeNode_Decorator_NavalTalk.InteractionName)
		{
			this.GetCitadel();
		}
	}

	public static new StaticString Name = "EventInteractWith";

	public IGameEntity Instigator { get; private set; }

	public QuestMarker QuestMarker { get; private set; }

	public IGameEntity Target { get; private set; }

	public string InteractionName { get; private set; }

	/// <summary>
	/// Follows point of interest, region, naval empire, pirate council and fortress in turn; any
	/// missing link returns early and leaves Target unchanged.
	/// </summary>
	private void GetCitadel()
	{
		PointOfInterest pointOfInterest = this.Target as PointOfInterest;
		// Only a facility point of interest in a region with a naval empire can lead to a
		// fortress.
		if (pointOfInterest == null || pointOfInterest.Type != Fortress.Facility || pointOfInterest.Region == null || pointOfInterest.Region.NavalEmpire == null)
		{
			return;
		}
		PirateCouncil agency = pointOfInterest.Region.NavalEmpire.GetAgency<PirateCouncil>();
		if (agency == null)
		{
			return;
		}
		// The fortress is found by the target's world position, not by its identity.
		Fortress fortressAt = agency.GetFortressAt(pointOfInterest.WorldPosition);
		if (fortressAt != null && fortressAt.PointOfInterest != null)
		{
			// Replaced only when the fortress has its own point of interest.
			this.Target = fortressAt.PointOfInterest;
		}
	}
}
