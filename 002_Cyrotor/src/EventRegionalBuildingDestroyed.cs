/// <summary>
/// Game event addressed to one empire that records a second empire as the destroyer, the building's
/// name as a plain string, and its WorldPosition.
/// </summary>
public class EventRegionalBuildingDestroyed : Cyrotor.Unity.Event.GameEvent
{
	/// <summary>
	/// Typed as the unqualified Empire, while the base receives a Cyrotor.Unity.Game.Empire.
	/// </summary>
	public Empire Destroyer { get; private set; }
	public string BuildingName { get; private set; }
	public WorldPosition WorldPosition { get; private set; }
	public static Cyrotor.StaticString Name = "EventRegionalBuildingDestroyed";

	public EventRegionalBuildingDestroyed(Cyrotor.Unity.Game.Empire empire, Empire destroyer, string buildingName, WorldPosition worldPosition)
		: base(empire, EventRegionalBuildingDestroyed.Name, new object[0])
	{
		this.Destroyer = destroyer;
		this.BuildingName = buildingName;
		this.WorldPosition = worldPosition;
	}
}
