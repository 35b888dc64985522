/// <summary>
/// Pathfinding context: Default, Encounter or NavalEncounter, with Default as 0.
/// </summary>
public enum PathfindingContextMode
{
	Default,
	Encounter,
	NavalEncounter
}
