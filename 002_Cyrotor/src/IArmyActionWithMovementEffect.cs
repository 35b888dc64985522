/// <summary>
/// Army action exposing a ZeroMovement flag for its movement effect.
/// </summary>
public interface IArmyActionWithMovementEffect
{
	bool ZeroMovement { get; }
}
