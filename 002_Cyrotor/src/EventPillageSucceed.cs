using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Pillage event for a successful pillage that adds the looted items to the army and point of
/// interest.
/// </summary>
public class EventPillageSucceed : EventPillageUpdate
{
	public EventPillageSucceed(Cyrotor.Unity.Game.Empire empire, Army instigator, PointOfInterest pointOfInterest, IDroppable[] loots) : base(empire, instigator, pointOfInterest, EventPillageSucceed.Name)
	{
		this.Loots = loots;
	}

	public static new StaticString Name = "EventPillageSucceed";

	/// <summary>
	/// Publicly settable, so the loot array can be replaced after construction.
	/// </summary>
	public IDroppable[] Loots { get; set; }
}
