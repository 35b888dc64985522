using Cyrotor;

/// <summary>
/// The part of the pathfinding that the requests and contexts name: how a request is served and
/// the movement rules that depend on an empire (embarking on water without losing the turn's
/// movement).
/// </summary>
public partial class PathfindingManager
{
	/// <summary>
	/// Carried by an empire (granted by a technology or a faction trait) whose armies embark
	/// without spending their remaining movement.
	/// </summary>
	public static readonly StaticString TagFreeEmbark = new StaticString("FreeEmbark");

	/// <summary>
	/// How a path request is served.
	/// </summary>
	public enum RequestMode
	{
		Default
	}

	/// <summary>
	/// True when the empire's armies embark for free.
	/// </summary>
	public static bool CanFreeEmbark(Empire empire)
	{
		return empire != null && empire.SimulationObject != null && empire.SimulationObject.Tags.Contains(PathfindingManager.TagFreeEmbark);
	}
}
