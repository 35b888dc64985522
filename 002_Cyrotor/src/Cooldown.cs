/// <summary>
/// Cooldown record holding its duration, the entity it belongs to, and its start turn.
/// </summary>
public struct Cooldown
{
	public float Duration;

	public GameEntityGUID GameEntityGUID;

	public int TurnWhenStarted;
}
