/// <summary>
/// Anything that has a single read-only WorldPosition.
/// </summary>
public interface IWorldPositionable
{
	WorldPosition WorldPosition { get; }
}
